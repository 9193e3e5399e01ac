// Stands in for DOTween's Tween, Tweener and Sequence (DG.Tweening): timing, delay, ease and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float delay;
        private float elapsedDelay;
        internal Ease? ease;
        internal TweenCallback onStart;
        internal TweenCallback onComplete;
        internal bool sequenced;
        private bool started;
        private bool finished;

        internal Tween()
        {
        }

        // 推进 deltaTime 秒：仍在进行时返回 -1，结束（完成或因目标被销毁而终止）时返回剩余的时间
        internal float Advance(float deltaTime)
        {
            if (finished) return deltaTime;
            if (elapsedDelay < delay)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay) return -1;
                deltaTime = elapsedDelay - delay;
            }
            if (!started)
            {
                started = true;
                if (!Startup())
                {
                    finished = true;
                    return deltaTime;
                }
                if (onStart != null) onStart();
            }
            float left = Run(deltaTime, out bool killed);
            if (killed)
            {
                finished = true;
                return deltaTime;
            }
            if (left < 0) return -1;
            finished = true;
            if (onComplete != null) onComplete();
            return left;
        }

        // 开始时（延迟之后）取起始值；返回 false 表示目标已不存在
        internal virtual bool Startup()
        {
            return true;
        }

        internal abstract float Run(float deltaTime, out bool killed);
    }

    public abstract class Tweener : Tween
    {
        private readonly float duration;
        private float elapsed;

        internal Tweener(float duration)
        {
            this.duration = duration;
        }

        internal override float Run(float deltaTime, out bool killed)
        {
            elapsed += deltaTime;
            float t = duration > 0 ? Math.Min(1f, elapsed / duration) : 1f;
            killed = !Apply(Easing.Evaluate(ease, t));
            return elapsed >= duration ? elapsed - duration : -1;
        }

        // 写入进度 k 处的值；目标已被销毁时返回 false
        internal abstract bool Apply(float k);
    }

    // Transform 上的 Vector3 属性（localPosition / position / localScale），xOnly 时只改 x
    internal sealed class Vector3Tweener : Tweener
    {
        private readonly Transform target;
        private readonly Func<Transform, Vector3> getter;
        private readonly Action<Transform, Vector3> setter;
        private readonly Vector3 endValue;
        private readonly bool snapping;
        private readonly bool xOnly;
        private Vector3 startValue;

        internal Vector3Tweener(Transform target, Func<Transform, Vector3> getter, Action<Transform, Vector3> setter,
            Vector3 endValue, float duration, bool snapping, bool xOnly) : base(duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.snapping = snapping;
            this.xOnly = xOnly;
        }

        internal override bool Startup()
        {
            if (target == null) return false;
            startValue = getter(target);
            return true;
        }

        internal override bool Apply(float k)
        {
            if (target == null) return false;
            Vector3 value = getter(target);
            value.x = Lerp(startValue.x, endValue.x, k);
            if (!xOnly)
            {
                value.y = Lerp(startValue.y, endValue.y, k);
                value.z = Lerp(startValue.z, endValue.z, k);
            }
            setter(target, value);
            return true;
        }

        private float Lerp(float from, float to, float k)
        {
            float v = from + (to - from) * k;
            return snapping ? (float)Math.Round(v) : v;
        }
    }

    // 依次推进所添加的 tween、间隔与回调
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> items = new List<Tween>();
        private int index;

        internal Sequence()
        {
        }

        internal void Add(Tween tween)
        {
            if (tween == null || tween.sequenced) return;
            tween.sequenced = true;
            TweenManager.Remove(tween);
            items.Add(tween);
        }

        internal override float Run(float deltaTime, out bool killed)
        {
            killed = false;
            while (index < items.Count)
            {
                float left = items[index].Advance(deltaTime);
                if (left < 0) return -1;
                deltaTime = left;
                index++;
            }
            return deltaTime;
        }
    }

    internal sealed class IntervalTween : Tween
    {
        private readonly float duration;
        private float elapsed;

        internal IntervalTween(float duration)
        {
            this.duration = duration;
        }

        internal override float Run(float deltaTime, out bool killed)
        {
            killed = false;
            elapsed += deltaTime;
            return elapsed >= duration ? elapsed - duration : -1;
        }
    }

    internal sealed class CallbackTween : Tween
    {
        private readonly TweenCallback callback;

        internal CallbackTween(TweenCallback callback)
        {
            this.callback = callback;
        }

        internal override float Run(float deltaTime, out bool killed)
        {
            killed = false;
            if (callback != null) callback();
            return deltaTime;
        }
    }
}
