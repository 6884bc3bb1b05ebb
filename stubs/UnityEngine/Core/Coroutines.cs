// Stand-in for the Unity engine core yield instructions (Coroutine, WaitForSeconds, WaitUntil, ...,
// AsyncOperation). Engine's coroutine scheduler reads them; they hold their values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>
    /// Unity's Coroutine is an opaque handle to native state. This one instead keeps its owner,
    /// root enumerator, method name, done flag and wait data in managed fields that Engine's
    /// scheduler reads, and the constructor pushes the root enumerator as the first entry of the
    /// stack.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int waitFrame, waitPhase;
        internal float waitStart;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner; root = routine; this.methodName = methodName;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    // Counts unscaled (real) game time, which Engine advances by Engine.FrameDelta each frame.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        // A handler added after completion runs at once, as the engine does.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true; progress = 1f;
            var h = completedHandlers; completedHandlers = null;
            h?.Invoke(this);
        }
        internal static AsyncOperation Done() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
