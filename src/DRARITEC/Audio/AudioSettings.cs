/*
 * Wraps MasterAudio's persisted mute flags as on/off switches. Each query reports on unless its
 * flag is true, and each change stores the inverse of enabled.
 */
using DarkTonic.MasterAudio;

namespace DRARITEC.Audio
{
    public class AudioSettings
    {
        public bool IsMusicOn()
        {
            return PersistentAudioSettings.MusicMuted != true;
        }

        public bool IsSoundOn()
        {
            return PersistentAudioSettings.MixerMuted != true;
        }

        public void ChangeMusicSettings(bool enabled)
        {
            PersistentAudioSettings.MusicMuted = !enabled;
        }

        public void ChangeSoundSetting(bool enabled)
        {
            PersistentAudioSettings.MixerMuted = !enabled;
        }
    }
}
