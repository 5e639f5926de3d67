// Stand-in for DOTween's core (DG.Tweening): tweens move values over the stand-in clock, one step per Engine.Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only four eases exist in this stub; DOTween itself defines many more, such as InQuad and
    /// OutBounce.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutSine, InOutSine }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool started, killed;
        internal Action Begin;
        internal Action<float> Apply;

        internal void Step(float dt)
        {
            var o = target as UnityEngine.Object;
            if (target is UnityEngine.Object && !o) { killed = true; return; }
            if (!started) { started = true; Begin(); }
            elapsed += dt;
            float p = duration <= 0f || elapsed >= duration ? 1f : elapsed / duration;
            Apply(Eval(ease, p));
            if (p >= 1f) Finish();
        }

        internal void Finish()
        {
            killed = true;
            if (onComplete != null) onComplete();
        }

        static float Eval(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (float)(1 - Math.Cos(t * Math.PI)) / 2;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(object target, float duration, Action begin, Action<float> apply)
        {
            this.target = target; this.duration = duration; Begin = begin; Apply = apply;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Engine.Update += Tick;
            Engine.Reset += tweens.Clear;
        }

        static void Tick()
        {
            foreach (var t in tweens.ToArray())
                if (!t.killed) t.Step(Time.deltaTime);
            tweens.RemoveAll(t => t.killed);
        }

        internal static Tweener Make<T>(object target, DOGetter<T> get, DOSetter<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            T from = default(T);
            var tw = new Tweener(target, duration, () => from = get(), p => set(lerp(from, end, p)));
            tweens.Add(tw);
            return tw;
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (!t.killed && t.target == target) { n++; t.Kill(complete); }
            return n;
        }

        /// <summary>
        /// Only a Vector3 form exists here; DOTween overloads To for float, int, Vector2, Color and
        /// other types.
        /// </summary>
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(null, getter, setter, endValue, duration, Lerp);
        }

        internal static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t)); }
        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t)); }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Only OnComplete and SetEase exist here; DOTween also offers settings such as SetDelay
        /// and SetLoops.
        /// </summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t.killed) return;
            if (!complete) { t.killed = true; return; }
            if (!t.started) { t.started = true; t.Begin(); }
            t.Apply(1f);
            t.Finish();
        }
    }
}
