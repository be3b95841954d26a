// Stand-in for UnityEngine (Unity engine): the coroutine scheduler (not a Unity name).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Each yielded value is sorted by its type. WaitForSeconds, WaitForEndOfFrame, a Coroutine and
    /// a nested IEnumerator each get their own wait, and any other value waits for Update on a
    /// later frame. So a WaitForFixedUpdate resumes after Update here, while Unity resumes it after
    /// the fixed step.
    /// </summary>
    internal static class Coroutines
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine }

        internal sealed class Routine
        {
            internal MonoBehaviour owner;
            internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            internal bool done;
            internal Wait wait;
            internal float until;
            internal int frame;
            internal Routine awaited;
        }

        static readonly List<Routine> routines = new List<Routine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator e)
        {
            if (e == null) return null;
            if (!owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Routine r = new Routine { owner = owner };
            r.stack.Push(e);
            routines.Add(r);
            Step(r);
            return new Coroutine(r);
        }

        // Runs the routine until it yields something to wait for, or ends.
        static void Step(Routine r)
        {
            while (!r.done)
            {
                IEnumerator top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex, r.owner);
                    Finish(r);
                    return;
                }
                if (r.done) return;
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { Finish(r); return; }
                    continue;
                }
                object y = top.Current;
                r.frame = Time.frameCount;
                r.awaited = null;
                if (y is WaitForSeconds w) { r.wait = Wait.Seconds; r.until = Time.time + w.seconds; return; }
                if (y is WaitForEndOfFrame) { r.wait = Wait.EndOfFrame; return; }
                if (y is Coroutine c)
                {
                    if (c.routine == null || c.routine.done) continue;
                    r.wait = Wait.Routine; r.awaited = c.routine; return;
                }
                if (y is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.wait = Wait.NextFrame;
                return;
            }
        }

        // Ends the routine; those waiting for it go on at once.
        static void Finish(Routine r)
        {
            r.done = true;
            routines.Remove(r);
            foreach (Routine w in routines.ToArray())
                if (!w.done && w.wait == Wait.Routine && w.awaited == r && Object.Alive(w.owner) && w.owner.owner.activeInHierarchy) Step(w);
        }

        static bool Due(Routine r, bool endOfFrame)
        {
            if (r.done) return false;
            switch (r.wait)
            {
                case Wait.EndOfFrame: return endOfFrame;
                case Wait.Seconds: return !endOfFrame && r.frame < Time.frameCount && Time.time >= r.until;
                case Wait.Routine: return !endOfFrame && (r.awaited == null || r.awaited.done);
                default: return !endOfFrame && r.frame < Time.frameCount;
            }
        }

        // Resumes every routine whose wait is over: after Update (endOfFrame false) or at the end of the frame.
        internal static void Resume(bool endOfFrame)
        {
            foreach (Routine r in routines.ToArray())
                if (Due(r, endOfFrame)) Step(r);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Routine r in routines)
                if (ReferenceEquals(r.owner, owner)) r.done = true;
            routines.RemoveAll(r => r.done);
        }

        internal static void Clear() { routines.Clear(); }
    }
}
