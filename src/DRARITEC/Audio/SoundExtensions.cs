/*
 * Extension methods that play, stop and query MasterAudio sound groups by Sound value, using the
 * enum name as the group name. Every method returns without effect, or returns false, for
 * Sound.None. The stop methods also do nothing when no MasterAudio instance exists.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace DRARITEC.Audio
{
    public static class SoundExtensions
    {
        public static void Play(this Sound sound)
        {
            if (sound == Sound.None)
                return;

            MasterAudio.PlaySoundAndForget(sound.ToString());
        }

        public static void PlayWithDelay(this Sound sound, float delay)
        {
            if (sound == Sound.None)
                return;

            // Passes volume 1 and no pitch override, so only the delay differs from Play.
            MasterAudio.PlaySoundAndForget(sound.ToString(), 1f, null, delay);
        }

        public static void Play(this Sound sound, Transform transform)
        {
            if (sound == Sound.None)
                return;

            // The sound is positioned in 3D and follows the given transform as it moves.
            MasterAudio.PlaySound3DFollowTransformAndForget(sound.ToString(), transform);
        }

        public static void PlayAfterStop(this Sound sound)
        {
            if (sound == Sound.None)
                return;

            // Plays only when no variation of the group is playing, so repeated calls don't stack
            // overlapping copies.
            if (sound.IsPlaying())
                return;

            MasterAudio.PlaySoundAndForget(sound.ToString());
        }

        public static void PlayAfterStopWithDelay(this Sound sound, float delay)
        {
            if (sound == Sound.None)
                return;

            if (sound.IsPlaying())
                return;

            MasterAudio.PlaySoundAndForget(sound.ToString(), 1f, null, delay);
        }

        public static void Stop(this Sound sound)
        {
            if (sound == Sound.None)
                return;

            if (MasterAudio.SafeInstance == null)
                return;

            MasterAudio.StopAllOfSound(sound.ToString());
        }

        public static void Stop(this Sound sound, Transform transform)
        {
            if (sound == Sound.None)
                return;

            if (MasterAudio.SafeInstance == null)
                return;

            // Stops only the group's sounds attached to this transform and leaves other instances
            // of the same sound playing.
            MasterAudio.StopSoundGroupOfTransform(transform, sound.ToString());
        }

        public static bool IsLoop(this Sound sound)
        {
            if (sound == Sound.None)
                return false;

            var group = MasterAudio.GrabGroup(sound.ToString());

            // True if any variation in the group loops; a group with no variations yields false.
            return group.groupVariations.Any(v => v.AudioLoops);
        }

        public static bool IsPlaying(this Sound sound)
        {
            if (sound == Sound.None)
                return false;

            var group = MasterAudio.GrabGroup(sound.ToString());

            return group.groupVariations.Any(v => v.IsPlaying);
        }
    }
}
