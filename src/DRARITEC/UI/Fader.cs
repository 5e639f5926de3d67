/*
 * Fades a full-screen cover in and out through its child CanvasGroup, with an optional child
 * Slider as a progress bar. Show runs the slider from 0 to 1 over five seconds but returns only
 * the one-second fade, so callers' OnComplete fires after one second.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace DRARITEC.UI
{
    public class Fader : MonoBehaviour
    {
        private CanvasGroup _canvasGroup;
        private Slider _slider;

        public void Awake()
        {
            _canvasGroup = GetComponentInChildren<CanvasGroup>();
            _slider = GetComponentInChildren<Slider>();
        }

        public Tweener Show()
        {
            if (_slider != null)
            {
                _slider.value = 0f;

                _slider.DOValue(1f, 5f);
            }
            return _canvasGroup.DOFade(1f, 1f);
        }

        public Tweener Hide()
        {
            if (_slider != null)
            {
                _slider.DOKill();
                _slider.value = 1f;
            }
            return _canvasGroup.DOFade(0f, 1f);
        }
    }
}
