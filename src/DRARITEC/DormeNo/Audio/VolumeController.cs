/*
 * Global access point for fading music and sound-group volumes, each through a two-step toggle.
 * Instance is assigned in Start, so it stays null until this object has started. The sound toggle
 * is one flag shared by all groups, so calls for different groups alternate between the fade-in
 * and fade-out branches.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

namespace DRARITEC.DormeNo.Audio
{
    public class VolumeController : MonoBehaviour
    {
        public static VolumeController Instance;
        MusicController _musicController;

        bool _isVolumeMusicChange;
        bool _isVolumeSoundChange;

        // Use this for initialization
        void Start()
        {
            Instance = this;
            // Looked up once; if no MusicController exists, the music calls do nothing.
            _musicController = FindObjectOfType<MusicController>();
        }

        /// <summary>
        /// First - Music Fade To Minimum
        /// Second - Music Fade In
        /// </summary>
        public void ChandgeMusicVolume(float volume)
        {
            if (_musicController)
            {
                if (!_isVolumeMusicChange)
                {
                    _isVolumeMusicChange = true;
                    _musicController.FadeToVolume(volume);
                }
                else
                {
                    _isVolumeMusicChange = false;
                    _musicController.FadeIn();
                }
            }
        }

        /// <summary>
        /// First - Sound Fade To Minimum
        /// Second - Sound Fade In
        /// </summary>
        public void ChangeSoundVolume(string sType, float smooth, Action callback)
        {
            if (!_isVolumeSoundChange)
            {
                // Starting from zero makes the group fade in from silence to full volume over
                // smooth seconds.
                MasterAudio.SetGroupVolume(sType, 0);
                _isVolumeSoundChange = true;
                MasterAudio.FadeSoundGroupToVolume(sType, 1f, smooth, null);
            }
            else
            {
                _isVolumeSoundChange = false;
                // The callback is handed to MasterAudio's fade, so callers can stop the sound once
                // its volume reaches zero.
                MasterAudio.FadeSoundGroupToVolume(sType, 0f, smooth, callback);
            }
        }

        public void StopAllSound()
        {
            MasterAudio.StopEverything();
        }

        private void OnDestroy()
        {
            // Resets the toggle and restores the music with FadeIn, so the music is not left
            // lowered when this object goes away.
            _isVolumeMusicChange = false;
            if (_musicController)
                _musicController.FadeIn();
        }
    }
}
