/*
 * Plays its Sound attached to this object's transform on Start and stops that transform's instance
 * when the object is destroyed; GetSound exposes the configured value.
 */
using UnityEngine;

namespace DRARITEC.Audio
{
    public class SoundOnStart : MonoBehaviour
    {
        [SerializeField]
        private Sound _sound = Sound.None;

        public void Start()
        {
            _sound.Play(transform);
        }

        public void OnDestroy()
        {
            _sound.Stop(transform);
        }

        public Sound GetSound()
        {
            return _sound;
        }
    }
}
