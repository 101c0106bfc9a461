// Stand-in for the Unity engine: MonoBehaviour, its life cycle and its coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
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

        public void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone
        {
            // Always true in this base, so a coroutine yielding a plain AsyncOperation waits only
            // until the next coroutine pass; Unity's operations report a real load.
            get { return true; }
        }

        public virtual float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        /// <summary>
        /// Only stored: loading never holds back while it is false, unlike Unity, where progress
        /// stops at 0.9 and isDone stays false until it is set true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> waiting;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // Runs the routine until it yields something to wait for, or ends.
        internal void Advance()
        {
            waiting = null;
            while (!finished && waiting == null)
            {
                if (owner.destroyed || owner.gameObject.destroyed)
                {
                    finished = true;
                    return;
                }
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        finished = true;
                    }
                    continue;
                }
                object current = top.Current;
                if (current == null)
                {
                    int frame = EngineLoop.Frame;
                    waiting = () => EngineLoop.Frame == frame;
                }
                else if (current is WaitForSeconds wait)
                {
                    float until = Time.time + wait.seconds;
                    waiting = () => Time.time < until;
                }
                else if (current is WaitForEndOfFrame)
                {
                    // Resumes at the next frame's coroutine pass, where Unity resumes at the end
                    // of the same frame after rendering.
                    int frame = EngineLoop.Frame;
                    waiting = () => EngineLoop.Frame == frame;
                }
                else if (current is Coroutine other)
                {
                    waiting = () => !other.finished;
                }
                else if (current is AsyncOperation op)
                {
                    waiting = () => !op.isDone;
                }
                else if (current is CustomYieldInstruction custom)
                {
                    waiting = () => custom.keepWaiting;
                }
                else if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                }
                else
                {
                    int frame = EngineLoop.Frame;
                    waiting = () => EngineLoop.Frame == frame;
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.finished = true;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.stack.Contains(routine)))
            {
                c.finished = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines)
            {
                c.finished = true;
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    // Calls the messages Unity sends (Awake, OnEnable, Start, Update...) by name, private ones too.
    internal static class LifeCycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message, Type[] args)
        {
            var key = (type, message + args.Length);
            if (cache.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (found != null)
                {
                    break;
                }
            }
            cache[key] = found;
            return found;
        }

        internal static void Send(Behaviour b, string message, params object[] args)
        {
            if (!(b is MonoBehaviour))
            {
                return;
            }
            MethodInfo method = Find(b.GetType(), message, args.Select(a => a.GetType()).ToArray());
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // The object became active in the hierarchy: Awake once, then OnEnable.
        internal static void Activate(Behaviour b)
        {
            if (b.destroyed)
            {
                return;
            }
            if (b is MonoBehaviour mb && !mb.awoken)
            {
                mb.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                Send(b, "OnEnable");
            }
        }

        internal static void Deactivate(Behaviour b)
        {
            if (b.enabled)
            {
                Send(b, "OnDisable");
            }
            if (b is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            Send(b, b.enabled ? "OnEnable" : "OnDisable");
        }
    }
}
