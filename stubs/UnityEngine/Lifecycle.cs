// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// MonoBehaviour with its messages (found by name, private too), coroutines, Invoke, and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs coroutines and Invoke calls for scripts by stepping each routine to its next yield and
    /// recording what it waits for, finds message methods by name through reflection with a cache
    /// keyed by type, name and argument count, and keeps the game clock that both read.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool onEnableSent;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (gameObject == null || !gameObject.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Host.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        /// <summary>Calls the named method (private too, found on the runtime type) after time seconds.</summary>
        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            MethodInfo method = Messages.Find(GetType(), methodName, 0);
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            Host.invokes.Add(new Host.Invocation
            {
                owner = this, method = method, due = Time.timeAsDouble + Math.Max(0, time), repeat = repeatRate,
            });
        }

        public void CancelInvoke() => Host.invokes.RemoveAll(i => i.owner == this);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, Frame, Time, EndOfFrame, FixedUpdate, Other, Done }

        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly List<Coroutine> _waiters = new List<Coroutine>();
        internal Wait wait = Wait.None;
        internal int resumeFrame;
        internal double resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal bool Done => wait == Wait.Done;

        internal void Stop()
        {
            wait = Wait.Done;
            _stack.Clear();
            Host.coroutines.Remove(this);
        }

        /// <summary>Runs the coroutine until its next yield and records what that yield waits for.</summary>
        internal void Step()
        {
            while (_stack.Count > 0 && wait != Wait.Done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    break;
                }
                if (wait == Wait.Done)
                {
                    break;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case WaitForSeconds s:
                        wait = Wait.Time;
                        resumeTime = Time.timeAsDouble + s.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        wait = Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        wait = Wait.FixedUpdate;
                        return;
                    case Coroutine c when !c.Done:
                        wait = Wait.Other;
                        c._waiters.Add(this);
                        return;
                    case Coroutine _:
                        continue;
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    default:
                        wait = Wait.Frame;
                        resumeFrame = Time.frameCount + 1;
                        return;
                }
            }
            if (wait != Wait.Done)
            {
                wait = Wait.Done;
                Host.coroutines.Remove(this);
            }
            foreach (Coroutine w in _waiters)
            {
                if (w.wait == Wait.Other)
                {
                    w.wait = Wait.None;
                    w.Step();
                }
            }
            _waiters.Clear();
        }

        internal bool Due(Wait phase) => phase switch
        {
            Wait.Frame => wait == Wait.Frame && Time.frameCount >= resumeFrame || wait == Wait.Time && Time.timeAsDouble >= resumeTime - 1e-6,
            _ => wait == phase,
        };

        internal void Resume()
        {
            wait = Wait.None;
            Step();
        }
    }

    /// <summary>Finds message methods by name from the most derived class up (private too); the first found is called.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> _cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int maxArgs)
        {
            if (_cache.TryGetValue((type, name, maxArgs), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == name && m.GetParameters().Length <= maxArgs && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            _cache[(type, name, maxArgs)] = found;
            return found;
        }

        /// <summary>Calls the message if the target declares it; an exception is logged, as Unity does, and the frame goes on.</summary>
        internal static void Send(Object target, string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = Find(target.GetType(), name, withArg ? 1 : 0);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && target is MonoBehaviour mb && Object.Alive(mb))
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>Sends to every script on a live object (disabled ones too, as SendMessage does).</summary>
        internal static void SendToObject(GameObject go, string name, object arg = null, bool withArg = false)
        {
            if (!go.Live)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && Object.Alive(mb) && mb.awoken)
                {
                    Send(mb, name, arg, withArg);
                }
            }
        }
    }

    public static class Time
    {
        internal static double timeAsDouble;

        /// <summary>Game time at the start of this frame; one fixed step per frame, so FixedUpdate sees it too.</summary>
        public static float time => (float)timeAsDouble;
        public static float deltaTime => Host.FrameTime;
        /// <summary>
        /// Returns the same value as deltaTime and has no setter, unlike Unity, where the fixed
        /// step is a separate value that defaults to 0.02 seconds and can be set.
        /// </summary>
        public static float fixedDeltaTime => Host.FrameTime;
        public static int frameCount { get; internal set; }
    }
}
