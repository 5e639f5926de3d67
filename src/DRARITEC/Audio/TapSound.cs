/*
 * Plays the configured Sound without a position each time OnClick is invoked; the Sound property
 * only lets code replace that value.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Audio
{
    public class TapSound : MonoBehaviour
    {
        [SerializeField]
        private Sound _sound;

        public Sound Sound
        {
            set
            {
                _sound = value;
            }
        }

        public void OnClick()
        {
            _sound.Play();
        }
    }
}
