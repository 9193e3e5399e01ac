// Part of the stand-in for the Unity engine: MonoBehaviour, coroutines and the things they wait for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine to its first yield now; it resumes after Update in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null) return null;
            if (destroyed || gameObject is null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Scheduler.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is null) return;
            routine.Stop();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Something that finishes later; a coroutine that yields it waits until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool done;

        internal AsyncOperation(bool done) { this.done = done; }

        public bool isDone { get { return done; } }

        internal void Finish() { done = true; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeTime;
        internal int lastFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }
    }

    /// <summary>Runs the coroutines of all MonoBehaviours.</summary>
    internal static class Scheduler
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>Resumes every coroutine whose wait is over (called once a frame, after Update).</summary>
        internal static void ResumeAll()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done || co.lastFrame == Engine.frameCount) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.Stop(); continue; }
                if (!Ready(co)) continue;
                Advance(co);
            }
            running.RemoveAll(c => c.done);
        }

        private static bool Ready(Coroutine co)
        {
            object w = co.waitingFor;
            if (w is WaitForSeconds) return Time.time >= co.resumeTime;
            if (w is Coroutine other) return other.done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        private static void Advance(Coroutine co)
        {
            co.lastFrame = Engine.frameCount;
            co.waitingFor = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Engine.LogException(e);
                    co.Stop();
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingFor = yielded;
                if (yielded is WaitForSeconds wait) co.resumeTime = Time.time + wait.seconds;
                return;
            }
        }

        /// <summary>Ends a coroutine; those waiting for it go on at once, as in Unity.</summary>
        private static void Finish(Coroutine co)
        {
            co.Stop();
            foreach (Coroutine w in running.ToArray())
                if (!w.done && ReferenceEquals(w.waitingFor, co)) Advance(w);
        }

        internal static void StopAllOf(MonoBehaviour owner)
        {
            foreach (Coroutine co in running)
                if (ReferenceEquals(co.owner, owner)) co.Stop();
        }
    }
}
