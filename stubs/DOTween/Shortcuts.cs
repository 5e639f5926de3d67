// Stand-in for DOTween's shortcut extensions (DG.Tweening) on Transform, RectTransform, CanvasGroup and Slider.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Unlike DOTween, these move, anchor and slider shortcuts take no snapping argument, and
        /// DORotate here has no RotateMode parameter.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Make(t, () => t.position, v => t.position = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOMoveZ(this Transform t, float endValue, float duration)
        {
            return DOTween.Make(t, () => t.position.z, z => { var p = t.position; p.z = z; t.position = p; }, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Make(t, () => t.localPosition, v => t.localPosition = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
        {
            return DOTween.Make(t, () => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
        {
            return DOTween.Make(t, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration)
        {
            return DOTween.Make(t, () => t.localPosition.z, z => { var p = t.localPosition; p.z = z; t.localPosition = p; }, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Make(t, () => t.localScale, v => t.localScale = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // Each Euler axis turns the short way round, as a rotation would.
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Make(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, (a, b, p) =>
                new Vector3(a.x + Turn(a.x, b.x) * p, a.y + Turn(a.y, b.y) * p, a.z + Turn(a.z, b.z) * p));
        }

        static float Turn(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration)
        {
            return DOTween.Make(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
        {
            return DOTween.Make(g, () => g.alpha, a => g.alpha = a, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOValue(this Slider s, float endValue, float duration)
        {
            return DOTween.Make(s, () => s.value, v => s.value = v, endValue, duration, DOTween.Lerp);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.KillTarget(target, complete);
        }
    }
}
