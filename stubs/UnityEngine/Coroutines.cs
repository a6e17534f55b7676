// Stand-in for the Unity engine API (UnityEngine.YieldInstruction, Coroutine, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate) and the scheduler that resumes coroutines in the player
// loop: null = next frame, WaitForSeconds on scaled time, WaitForSecondsRealtime on unscaled time, end of frame,
// after a fixed step, and nested IEnumerator / Coroutine yields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// This stub derives it from YieldInstruction; in Unity it is a CustomYieldInstruction, with
    /// keepWaiting and Reset.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        internal CoroutineScheduler.Wait m_Wait;
        internal double m_Until;
        internal int m_YieldFrame;
        internal long m_YieldSerial;
        internal Coroutine m_WaitOn;
        internal List<Coroutine> m_Waiters;

        internal Coroutine() { }
    }

    internal static class CoroutineScheduler
    {
        internal enum Wait { NextFrame, Seconds, Realtime, EndOfFrame, FixedUpdate, Coroutine }
        internal enum Phase { Fixed, Update, EndOfFrame }

        internal static List<Coroutine> s_Active = new List<Coroutine>();
        static long s_Serial;

        internal static void Reset()
        {
            s_Active.Clear();
        }

        // Runs the routine at once up to its first yield, as Unity's StartCoroutine does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Routine = routine;
            co.m_MethodName = methodName;
            s_Active.Add(co);
            owner.m_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            co.m_Owner.m_Coroutines.Remove(co);
        }

        static void Finish(Coroutine co)
        {
            Stop(co);
            if (co.m_Waiters == null) return;
            foreach (Coroutine w in co.m_Waiters.ToArray())
            {
                if (!w.m_Done && w.m_WaitOn == co) Advance(w);
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                bool more;
                try
                {
                    more = co.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e);
                    more = false;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    Finish(co);
                    return;
                }

                object y = co.m_Routine.Current;
                co.m_YieldFrame = Time.frameCount;
                co.m_YieldSerial = ++s_Serial;
                co.m_WaitOn = null;
                co.m_Wait = Wait.NextFrame;

                if (y is WaitForSeconds)
                {
                    co.m_Wait = Wait.Seconds;
                    co.m_Until = Time.Now + ((WaitForSeconds)y).m_Seconds;
                }
                else if (y is WaitForSecondsRealtime)
                {
                    co.m_Wait = Wait.Realtime;
                    co.m_Until = Time.s_Realtime + ((WaitForSecondsRealtime)y).waitTime;
                }
                else if (y is WaitForEndOfFrame)
                {
                    co.m_Wait = Wait.EndOfFrame;
                }
                else if (y is WaitForFixedUpdate)
                {
                    co.m_Wait = Wait.FixedUpdate;
                }
                else if (y is Coroutine || y is IEnumerator)
                {
                    Coroutine child = y as Coroutine;
                    if (child == null) child = Start(co.m_Owner, (IEnumerator)y, null);
                    if (child.m_Done) continue;
                    co.m_Wait = Wait.Coroutine;
                    co.m_WaitOn = child;
                    if (child.m_Waiters == null) child.m_Waiters = new List<Coroutine>();
                    child.m_Waiters.Add(co);
                }
                return;
            }
        }

        // Resumes the coroutines whose wait ends in this phase; one that yields during the phase waits for a later one.
        internal static void RunPhase(Phase phase)
        {
            long serial = s_Serial;
            int frame = Time.frameCount;
            foreach (Coroutine co in s_Active.ToArray())
            {
                if (co.m_Done || co.m_YieldSerial > serial) continue;
                bool resume = false;
                switch (co.m_Wait)
                {
                    case Wait.NextFrame: resume = phase == Phase.Update && co.m_YieldFrame < frame; break;
                    case Wait.Seconds: resume = phase == Phase.Update && co.m_YieldFrame < frame && Time.s_Time >= co.m_Until; break;
                    case Wait.Realtime: resume = phase == Phase.Update && co.m_YieldFrame < frame && Time.s_Realtime >= co.m_Until; break;
                    case Wait.EndOfFrame: resume = phase == Phase.EndOfFrame; break;
                    case Wait.FixedUpdate: resume = phase == Phase.Fixed; break;
                    case Wait.Coroutine: resume = phase == Phase.Update && co.m_WaitOn.m_Done; break;
                }
                if (resume) Advance(co);
            }
            if (phase == Phase.EndOfFrame) s_Active.RemoveAll(c => c.m_Done);
        }

        // Stops every coroutine of a behaviour (its GameObject was deactivated or it was destroyed).
        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (Coroutine co in mb.m_Coroutines.ToArray()) Stop(co);
        }
    }
}
