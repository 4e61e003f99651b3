// Stand-in for the Unity engine: coroutines, yield instructions and Invoke timers, advanced by the
// player loop's frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal float m_resumeTime;
        internal bool m_endOfFrame;
        internal Coroutine m_waitFor;
        internal AsyncOperation m_waitOp;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
        }

        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_owner = owner };
            co.m_stack.Push(routine);
            s_running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.m_done = true;
            s_running.Remove(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_running.ToArray())
            {
                if (ReferenceEquals(co.m_owner, owner)) Stop(co);
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.m_endOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (co.m_waitFor != null && !co.m_waitFor.m_done) return false;
            if (co.m_waitOp != null && !co.m_waitOp.isDone) return false;
            return Time.time + 1e-5f >= co.m_resumeTime;
        }

        /// <summary>Resumes every coroutine whose wait is over; at the end of the frame only those waiting for it.</summary>
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine co in s_running.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner == null || !co.m_owner.gameObject.activeInHierarchy) { Stop(co); continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
            if (!endOfFrame) TickInvokes();
        }

        static void Step(Coroutine co)
        {
            co.m_resumeTime = 0f;
            co.m_endOfFrame = false;
            co.m_waitFor = null;
            co.m_waitOp = null;
            while (co.m_stack.Count > 0 && !co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_owner);
                    Stop(co);
                    // With Host.ThrowExceptions set, the exception is rethrown after it is logged
                    // and the coroutine is stopped, so it reaches whoever started or ticked the
                    // coroutine. Unity only logs it and stops the coroutine.
                    if (Host.ThrowExceptions) throw;
                    return;
                }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_stack.Pop();
                    continue;
                }
                object y = top is CustomYieldInstruction ? null : top.Current;
                if (top is CustomYieldInstruction) return;
                if (y == null) return;
                if (y is WaitForSeconds) { co.m_resumeTime = Time.time + ((WaitForSeconds)y).m_Seconds; return; }
                if (y is WaitForEndOfFrame) { co.m_endOfFrame = true; return; }
                if (y is Coroutine) { co.m_waitFor = (Coroutine)y; if (!co.m_waitFor.m_done) return; continue; }
                if (y is AsyncOperation) { co.m_waitOp = (AsyncOperation)y; if (!co.m_waitOp.isDone) return; continue; }
                if (y is IEnumerator)
                {
                    co.m_stack.Push((IEnumerator)y);
                    if (y is CustomYieldInstruction && !((CustomYieldInstruction)y).keepWaiting) { co.m_stack.Pop(); continue; }
                    if (y is CustomYieldInstruction) return;
                    continue;
                }
                return;
            }
            if (co.m_stack.Count == 0)
            {
                co.m_done = true;
                s_running.Remove(co);
            }
        }

        // Invoke -------------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
        }

        static void TickInvokes()
        {
            float now = Time.time + 1e-5f;
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.owner == null) { s_invokes.Remove(e); continue; }
                if (e.time > now || !e.owner.gameObject.activeInHierarchy) continue;
                if (e.repeat > 0f) e.time += e.repeat;
                else s_invokes.Remove(e);
                Engine.Call(e.owner, e.method);
            }
        }
    }
}
