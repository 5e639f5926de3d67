/*
 * Plays a Sound that follows this object's transform while the component is enabled, and stops
 * that transform's instance of it when the component is disabled.
 */
using UnityEngine;

namespace DRARITEC.Audio
{
    public class SoundBetweenEnableAndDisable : MonoBehaviour
    {
        [SerializeField]
        private Sound _sound = Sound.None;

        public void OnEnable()
        {
            _sound.Play(transform);
        }

        public void OnDisable()
        {
            _sound.Stop(transform);
        }
    }
}
