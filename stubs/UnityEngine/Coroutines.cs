// Stand-in for the Unity engine (UnityEngine): coroutines, yield instructions and Invoke scheduling. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Waits the given seconds of scaled game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A yield instruction that waits while keepWaiting is true (checked once a frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits the given seconds of unscaled time (runs while Time.timeScale is 0).</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f)
                {
                    m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                // The 1e-5 tolerance lets the wait end a hair early, where Unity compares
                // realtimeSinceStartup with the deadline exactly.
                bool wait = Time.realtimeSinceStartup + 1e-5f < m_WaitUntilTime;
                if (!wait)
                {
                    m_WaitUntilTime = -1f;
                }
                return wait;
            }
        }
    }

    /// <summary>A running coroutine; yield it to wait for its end.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        static int s_Stamp;

        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal bool done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_WaitFrame, m_WaitStamp;
        double m_WaitUntil;

        Coroutine()
        {
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.m_Stack.Push(routine);
            owner.m_Coroutines.Add(c);
            all.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            done = true;
            owner.m_Coroutines.Remove(this);
        }

        /// <summary>Runs the routine up to its next yield (a yielded IEnumerator runs nested, at once).</summary>
        void Advance()
        {
            while (!done)
            {
                IEnumerator e = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Stop();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                    {
                        Stop();
                        ResumeWaiters();
                        return;
                    }
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other && other.done)
                {
                    continue;
                }
                m_Wait = y;
                m_WaitFrame = Time.frameCount;
                m_WaitStamp = ++s_Stamp;
                if (y is WaitForSeconds w)
                {
                    m_WaitUntil = Time.timeD + w.m_Seconds;
                }
                return;
            }
        }

        /// <summary>Coroutines yielding this one go on at once when it ends.</summary>
        void ResumeWaiters()
        {
            foreach (Coroutine c in all.ToArray())
            {
                if (!c.done && ReferenceEquals(c.m_Wait, this))
                {
                    c.m_Wait = null;
                    c.Advance();
                }
            }
        }

        bool Ready(int phase, int stamp)
        {
            if (m_Wait is WaitForFixedUpdate)
            {
                return phase == 1 && m_WaitStamp <= stamp;
            }
            if (m_Wait is WaitForEndOfFrame)
            {
                return phase == 2 && m_WaitStamp <= stamp;
            }
            if (phase != 0 || m_WaitFrame >= Time.frameCount)
            {
                return false;
            }
            if (m_Wait is WaitForSeconds)
            {
                return Time.timeD + 1e-5 >= m_WaitUntil;
            }
            if (m_Wait is Coroutine c)
            {
                return c.done;
            }
            if (m_Wait is AsyncOperation op)
            {
                return op.isDone;
            }
            return true;
        }

        /// <summary>Resumes the coroutines due in a phase: 0 after Update, 1 after a fixed step, 2 at end of frame.</summary>
        internal static void RunPhase(int phase)
        {
            int stamp = s_Stamp;
            foreach (Coroutine c in all.ToArray())
            {
                if (!c.done && c.Ready(phase, stamp))
                {
                    c.m_Wait = null;
                    c.Advance();
                }
            }
            if (phase == 2)
            {
                all.RemoveAll(c => c.done);
            }
        }
    }

    /// <summary>Invoke/InvokeRepeating bookkeeping (scaled time).</summary>
    internal static class Invoker
    {
        sealed class Entry
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeat;
            public bool cancelled;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Entries.Add(new Entry { owner = owner, method = method, due = Time.timeD + time, repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (Entry e in s_Entries)
            {
                if (e.owner == owner && (method == null || e.method == method))
                {
                    e.cancelled = true;
                }
            }
            s_Entries.RemoveAll(e => e.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_Entries.Exists(e => !e.cancelled && e.owner == owner && (method == null || e.method == method));
        }

        internal static void Run()
        {
            foreach (Entry e in s_Entries.ToArray())
            {
                if (e.cancelled || e.owner.destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.timeD + 1e-5 < e.due)
                {
                    continue;
                }
                if (e.repeat > 0f)
                {
                    e.due += e.repeat;
                }
                else
                {
                    e.cancelled = true;
                }
                MethodInfo m = Engine.FindMethod(e.owner.GetType(), e.method, null);
                if (m == null || m.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                    continue;
                }
                Engine.Call(e.owner, m, null);
            }
            s_Entries.RemoveAll(e => e.cancelled);
        }

        internal static void Reset()
        {
            s_Entries.Clear();
        }
    }
}
