// Stand-in for the Unity engine: coroutines (Coroutine, WaitForSeconds, WaitUntil) and the runner that resumes them each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>(); // nested IEnumerators, innermost on top
        internal Func<bool> ready; // when the coroutine may go on; null = next frame
        internal Coroutine waitingFor; // a coroutine it yielded, which resumes it as soon as it ends
        internal int frame; // the frame it last ran in
        internal bool done;
    }

    /// <summary>Waits in game time (scaled by Time.timeScale).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Runs as a nested routine that keeps waiting, a frame at a time, until the predicate holds.</summary>
    public sealed class WaitUntil : IEnumerator
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !predicate();
        void IEnumerator.Reset() { }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        /// <summary>Runs the routine to its first yield at once.</summary>
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            co.ready = null;
            co.waitingFor = null;
            co.frame = Time.frameCount;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more = false, failed = true;
                Lifecycle.Guard(() => { more = top.MoveNext(); failed = false; });
                if (failed) Finish(co); // the exception is logged and the coroutine ends, as in Unity
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    Finish(co);
                    foreach (var parent in running.Where(p => p.waitingFor == co).ToList()) Advance(parent);
                    return;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        float until = Time.time + wait.seconds;
                        co.ready = () => Time.time >= until;
                        return;
                    case Coroutine other:
                        co.waitingFor = other;
                        co.ready = () => other.done;
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>After Update: resumes every coroutine whose wait is over (never in the frame it last ran). Coroutines of destroyed or deactivated owners were already stopped.</summary>
        internal static void Tick()
        {
            foreach (var co in running.ToList())
            {
                if (!co.done && co.frame != Time.frameCount && (co.ready == null || co.ready())) Advance(co);
            }
        }

        internal static void Finish(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            running.Remove(co);
        }

        internal static void StopOwnedBy(Object owner)
        {
            foreach (var co in running.Where(c => c.owner == (object)owner || c.owner.gameObject == (object)owner).ToList()) Finish(co);
        }
    }
}
