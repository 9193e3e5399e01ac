// Stands in for DOTween (DG.Tweening): DOTween.Sequence(), Ease, TweenCallback and the driver that advances tweens each frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InOutCubic
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }
    }

    // 曲线：未设 Ease 时按 DOTween 的默认 OutQuad
    internal static class Easing
    {
        internal static float Evaluate(Ease? ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutCubic:
                    if (t < 0.5f) return 4f * t * t * t;
                    float f = 2f * t - 2f;
                    return 0.5f * f * f * f + 1f;
                default:
                    return -t * (t - 2f);
            }
        }
    }

    // 活动中的顶层 tween；由隐藏的 DontDestroyOnLoad 对象在每帧 Update 中推进
    internal static class TweenManager
    {
        private static readonly List<Tween> active = new List<Tween>();
        private static DOTweenComponent driver;

        internal static T Add<T>(T tween) where T : Tween
        {
            active.Add(tween);
            if (driver == null)
            {
                GameObject go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideInHierarchy;
                Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            active.Remove(tween);
        }

        internal static void Update(float deltaTime)
        {
            // 回调中新建的 tween 从下一帧开始推进
            foreach (Tween tween in active.ToArray())
            {
                if (tween.sequenced || !active.Contains(tween)) continue;
                if (tween.Advance(deltaTime) >= 0) active.Remove(tween);
            }
        }
    }

    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime);
        }
    }
}
