/*
 * Animation event that plays a Sound attached to a target object and stops it again, optionally
 * fading through VolumeController. Play starts the sound only when nothing in its group is
 * playing, Stop acts only while something is, and Leave stops without checking. With smoothing on,
 * each call goes through VolumeController's single sound toggle, which alternates between a
 * fade-in and a fade-out followed by a callback. So a Play followed by a Stop fades in, then fades
 * out before stopping.
 */
using UnityEngine;
using DRARITEC.Animation;
using DRARITEC.DormeNo.Audio;

namespace DRARITEC.Audio
{
    public class SoundAnimationEvent : IAnimationEvent
    {
        [SerializeField]
        private bool _isSmooth;

        [SerializeField]
        private float _smooth;

        [SerializeField]
        private GameObject _targetGameObject;

        [SerializeField]
        private string _subStateName = string.Empty;

        [SerializeField]
        private Sound _sound = Sound.None;

        [SerializeField]
        private float _timeToPlay = 1f;

        [SerializeField]
        private float _timeToStop = -1f;

        [SerializeField]
        private string _animationName = string.Empty;

        public string SubStateName
        {
            get
            {
                return _subStateName;
            }
            set
            {
                _subStateName = value;
            }
        }

        public Sound Sound
        {
            get
            {
                return _sound;
            }
            set
            {
                _sound = value;
            }
        }

        public float TimeToPlay
        {
            get
            {
                return _timeToPlay;
            }
            set
            {
                _timeToPlay = value;
            }
        }

        public float TimeToStop
        {
            get
            {
                return _timeToStop;
            }
            set
            {
                _timeToStop = value;
            }
        }

        public bool IsSmooth
        {
            get
            {
                return _isSmooth;
            }
            set
            {
                _isSmooth = value;
            }
        }
        public float Smooth
        {
            get
            {
                return _smooth;
            }
            set
            {
                _smooth = value;
            }
        }


        public string AnimationName
        {
            get
            {
                return _animationName;
            }
            set
            {
                _animationName = value;
            }
        }

        public GameObject TargetGameObject
        {
            get
            {
                return _targetGameObject;
            }
            set
            {
                _targetGameObject = value;
            }
        }

        public void Enter()
        {
        }

        public void Play()
        {
            if (!_sound.IsPlaying())
            {
                if (IsSmooth)
                {                    
                    // This is the first toggle call, which silences the group and fades it up to
                    // full over _smooth seconds; that branch ignores the callback, so null is
                    // passed.
                    VolumeController.Instance.ChangeSoundVolume(_sound.ToString(), _smooth, null);
                }
               
                // The sound follows the target's transform, so TargetGameObject must be assigned
                // before Play runs.
                _sound.Play(TargetGameObject.transform);
            }
        }

        public void Stop()
        {
            if (_sound.IsPlaying())
            {
                // The stop is deferred to the fade-out callback, so the sound is cut only after
                // its volume reaches zero; without smoothing it stops at once.
                if (IsSmooth)                                        
                    VolumeController.Instance.ChangeSoundVolume(_sound.ToString(), _smooth, () => _sound.Stop(TargetGameObject.transform));
                else                
                    _sound.Stop(TargetGameObject.transform);
            }
        }

        /// <summary>
        /// Leave goes through the same toggle without checking IsPlaying, so whether it fades in or
        /// fades out and stops depends on how many smooth calls came before it.
        /// </summary>
        public void Leave()
        {
            if (IsSmooth)
                VolumeController.Instance.ChangeSoundVolume(_sound.ToString(), _smooth, () => _sound.Stop(TargetGameObject.transform));
            else
                _sound.Stop(TargetGameObject.transform);
        }

    }
}
