/*
 * Spins the icon about its z axis by _rotationSpeed degrees per frame, so speed follows frame
 * rate: the default 6 at 60 frames per second is 360 degrees per second.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.UI
{
    public class AnimatedProgress : MonoBehaviour
    {
        [SerializeField]
        private Image _progressIcon;

        [SerializeField]
        private float _rotationSpeed = 6;

        public void Update()
        {
            _progressIcon.transform.Rotate(0, 0, _rotationSpeed);
        }
    }
}
