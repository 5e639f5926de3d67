// Stand-in for Master Audio (DarkTonic.MasterAudio): sound groups are children of the MasterAudio object; playing is tracked on the stand-in clock.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        static MasterAudio instance;

        static MasterAudio() { Engine.Reset += () => instance = null; }

        public static MasterAudio SafeInstance
        {
            get { if (!instance) instance = FindObjectOfType<MasterAudio>(); return instance; }
        }

        MasterAudioGroup[] Groups => GetComponentsInChildren<MasterAudioGroup>(true);

        // The first two entries are the editor's placeholders, not groups.
        public List<string> GroupNames
        {
            get
            {
                var names = new List<string> { "[None]", "[Type In]" };
                foreach (var g in Groups) names.Add(g.name);
                return names;
            }
        }

        // For the player: a group child named after the sound, with variation children of the given clip length.
        public MasterAudioGroup AddGroup(string groupName, float clipLength, bool loops = false, int variations = 1)
        {
            var g = new GameObject(groupName).AddComponent<MasterAudioGroup>();
            g.transform.SetParent(transform, false);
            for (int i = 1; i <= variations; i++)
            {
                var v = new GameObject(groupName + i).AddComponent<SoundGroupVariation>();
                v.transform.SetParent(g.transform, false);
                v.ClipLength = clipLength;
                v.AudioLoops = loops;
            }
            return g;
        }

        public static MasterAudioGroup GrabGroup(string sType)
        {
            var ma = SafeInstance;
            if (ma == null) return null;
            foreach (var g in ma.Groups)
                if (g.name == sType) return g;
            Debug.LogError("MasterAudio: no Sound Group '" + sType + "'.");
            return null;
        }

        /// <summary>
        /// This and the two play methods below ignore volumePercentage and pitch in this stub,
        /// unlike Master Audio, which applies them to the variation it plays; only the delay and
        /// the followed transform are kept.
        /// </summary>
        public static bool PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f) =>
            Play(sType, delaySoundTime, null);

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f) =>
            Play(sType, delaySoundTime, null);

        public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f) =>
            Play(sType, delaySoundTime, sourceTrans);

        static bool Play(string sType, float delay, Transform follow)
        {
            if (SafeInstance == null) return false;
            var g = GrabGroup(sType);
            if (g == null) return false;
            var vars = g.groupVariations;
            if (vars.Count == 0) return false;
            (vars.Find(v => !v.IsPlaying) ?? vars[0]).Play(delay, follow);
            return true;
        }

        public static void StopAllOfSound(string sType)
        {
            var g = GrabGroup(sType);
            if (g != null) foreach (var v in g.groupVariations) v.Stop();
        }

        public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
        {
            var g = GrabGroup(sType);
            if (g != null) foreach (var v in g.groupVariations) if (v.FollowTransform == sourceTrans) v.Stop();
        }

        public static void StopEverything()
        {
            var ma = SafeInstance;
            if (ma != null) foreach (var v in ma.GetComponentsInChildren<SoundGroupVariation>(true)) v.Stop();
        }

        public static void SetGroupVolume(string sType, float volumeLevel)
        {
            var g = GrabGroup(sType);
            // Only the number is stored in this stub; no AudioSource volume changes, whereas
            // Master Audio applies the group volume to the group's playing variations.
            if (g != null) g.groupMasterVolume = volumeLevel;
        }

        public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime, Action completionCallback = null)
        {
            var g = GrabGroup(sType);
            if (g == null) return;
            if (g.fade != null) instance.StopCoroutine(g.fade);
            g.fade = instance.StartCoroutine(Fade(g, newVolume, fadeTime, completionCallback));
        }

        static IEnumerator Fade(MasterAudioGroup g, float to, float time, Action done)
        {
            float from = g.groupMasterVolume;
            for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
            {
                g.groupMasterVolume = from + (to - from) * t / time;
                yield return null;
            }
            g.groupMasterVolume = to;
            g.fade = null;
            if (done != null) done();
        }
    }

    public class MasterAudioGroup : MonoBehaviour
    {
        public float groupMasterVolume = 1f;
        internal Coroutine fade;
        public List<SoundGroupVariation> groupVariations => new List<SoundGroupVariation>(GetComponentsInChildren<SoundGroupVariation>(true));
    }

    public class SoundGroupVariation : MonoBehaviour
    {
        public float ClipLength = 1f;
        public bool AudioLoops;
        public Transform FollowTransform { get; private set; }
        bool playing;
        float endTime;

        public bool IsPlaying => playing && (AudioLoops || Time.unscaledTime < endTime);

        internal void Play(float delay, Transform follow)
        {
            FollowTransform = follow;
            playing = true;
            endTime = Time.unscaledTime + delay + ClipLength;
        }

        public void Stop()
        {
            playing = false;
            FollowTransform = null;
        }
    }

    public static class PersistentAudioSettings
    {
        public static bool? MusicMuted { get => Get("MasterAudio.MusicMuted"); set => Set("MasterAudio.MusicMuted", value); }
        public static bool? MixerMuted { get => Get("MasterAudio.MixerMuted"); set => Set("MasterAudio.MixerMuted", value); }

        static bool? Get(string key) => PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : (bool?)null;

        static void Set(string key, bool? value)
        {
            if (value.HasValue) PlayerPrefs.SetInt(key, value.Value ? 1 : 0);
            else PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
        }
    }
}
