// Stands in for DOTween's ShortcutExtensions and TweenSettingsExtensions (DG.Tweening): the called shortcuts and settings.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Add(new Vector3Tweener(target, t => t.localPosition, (t, v) => t.localPosition = v,
                endValue, duration, snapping, false));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.Add(new Vector3Tweener(target, t => t.localPosition, (t, v) => t.localPosition = v,
                new Vector3(endValue, 0, 0), duration, snapping, true));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Add(new Vector3Tweener(target, t => t.position, (t, v) => t.position = v,
                endValue, duration, snapping, false));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return TweenManager.Add(new Vector3Tweener(target, t => t.localScale, (t, v) => t.localScale = v,
                new Vector3(endValue, endValue, endValue), duration, false, false));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.Add(new CallbackTween(callback));
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.Add(new IntervalTween(interval));
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // 对 Sequence 只记下，不改变其内部的时间进度
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }
}
