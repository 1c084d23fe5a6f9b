// Stand-in for the Unity engine (UnityEngine.dll): coroutines (YieldInstruction, WaitForSeconds, Coroutine) and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine once Time.time has advanced by the given seconds.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>A running routine; yielding it from another coroutine waits for it to finish.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal Coroutine m_WaitingOn;
        internal double m_WaitUntil = double.NegativeInfinity;
        internal int m_LastStepFrame = -1;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }
    }

    /// <summary>
    /// Steps coroutines: null (or any other value) waits one frame, WaitForSeconds waits on
    /// Time.time, a Coroutine or IEnumerator waits until that routine ends. A waiting routine
    /// resumes in the same frame as the routine it waited on ends.
    /// </summary>
    internal static class CoroutineRunner
    {
        private const double TimeEpsilon = 1e-6;
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            owner.m_Coroutines.Add(coroutine);
            s_Running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>Called once a frame, after Update.</summary>
        internal static void Advance()
        {
            int frame = Time.frameCount;
            foreach (Coroutine coroutine in s_Running.ToArray())
            {
                if (coroutine.m_Done || coroutine.m_LastStepFrame == frame || coroutine.m_WaitingOn != null)
                {
                    continue;
                }
                if (coroutine.m_WaitUntil > Time.s_Time + TimeEpsilon)
                {
                    continue;
                }
                Step(coroutine);
            }
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.m_LastStepFrame = Time.frameCount;
            coroutine.m_WaitUntil = double.NegativeInfinity;
            coroutine.m_WaitingOn = null;
            bool more;
            try
            {
                more = coroutine.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(coroutine, true);
                return;
            }
            if (coroutine.m_Done)
            {
                return;
            }
            if (!more)
            {
                Finish(coroutine, true);
                return;
            }
            object yielded = coroutine.m_Routine.Current;
            WaitForSeconds wait = yielded as WaitForSeconds;
            Coroutine child = yielded as Coroutine;
            IEnumerator nested = yielded as IEnumerator;
            if (wait != null)
            {
                coroutine.m_WaitUntil = Time.s_Time + wait.m_Seconds;
            }
            else if (child != null)
            {
                WaitOn(coroutine, child);
            }
            else if (nested != null)
            {
                WaitOn(coroutine, Start(coroutine.m_Owner, nested));
            }
        }

        private static void WaitOn(Coroutine coroutine, Coroutine child)
        {
            if (!child.m_Done)
            {
                coroutine.m_WaitingOn = child;
                child.m_Waiters.Add(coroutine);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in owner.m_Coroutines.ToArray())
            {
                Finish(coroutine, false);
            }
        }

        /// <summary>
        /// Ends the routine. Routines waiting on it resume at once when it ran to its end, and on
        /// the next frame when it was stopped.
        /// </summary>
        private static void Finish(Coroutine coroutine, bool resumeWaiters)
        {
            if (coroutine.m_Done)
            {
                return;
            }
            coroutine.m_Done = true;
            s_Running.Remove(coroutine);
            coroutine.m_Owner.m_Coroutines.Remove(coroutine);
            Coroutine[] waiters = coroutine.m_Waiters.ToArray();
            coroutine.m_Waiters.Clear();
            foreach (Coroutine waiter in waiters)
            {
                if (waiter.m_Done || waiter.m_WaitingOn != coroutine)
                {
                    continue;
                }
                waiter.m_WaitingOn = null;
                if (resumeWaiters && waiter.m_LastStepFrame != Time.frameCount)
                {
                    Step(waiter);
                }
            }
        }
    }
}
