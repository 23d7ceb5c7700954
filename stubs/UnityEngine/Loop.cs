// Stand-in for the Unity engine: the player loop. One call of EngineLoop.Frame() is one frame:
// Start, FixedUpdate, Update, coroutines, the main-thread SynchronizationContext, LateUpdate, end of
// frame and pending destroys, in Unity's order, paced to Application.targetFrameRate.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public enum LoopPhase { FixedUpdate, Update, LateUpdate, EndOfFrame }

    public static class Time
    {
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    /// <summary>
    /// The main thread's SynchronizationContext: work posted from any thread runs on the frame
    /// loop's thread when the loop pumps it, once a frame.
    /// </summary>
    public sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue =
            new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (EngineLoop.IsMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s =>
            {
                try { d(s); }
                finally { done.Set(); }
            }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Pump()
        {
            var count = queue.Count;
            while (count-- > 0 && queue.TryDequeue(out var item))
            {
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal interface IFrameTicker
    {
        void Tick(float deltaTime);
    }

    public static partial class EngineLoop
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<IFrameTicker> Tickers = new List<IFrameTicker>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float due)> Destroys = new List<(Object, float)>();
        private static readonly Dictionary<LoopPhase, Queue<Action>> Scheduled =
            Enum.GetValues(typeof(LoopPhase)).Cast<LoopPhase>().ToDictionary(p => p, p => new Queue<Action>());

        private static int mainThreadId = -1;
        private static double lastFrameStart = -1;
        private static float fixedAccumulator;

        public static MainThreadContext Context { get; } = new MainThreadContext();

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        /// <summary>
        /// Set by Application.Quit; Run stops before the next frame.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Makes the calling thread the main thread, with the main-thread context installed.
        /// </summary>
        public static void Install()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>
        /// Runs the action once, in the given phase of the loop (the coming one, or the next
        /// frame's when that phase is already running).
        /// </summary>
        public static void Schedule(LoopPhase phase, Action action)
        {
            var queue = Scheduled[phase];
            lock (queue) queue.Enqueue(action);
        }

        /// <summary>
        /// Behaviours run in the order of their DefaultExecutionOrder, then in the order they came.
        /// </summary>
        internal static void Register(MonoBehaviour behaviour)
        {
            var order = Order(behaviour);
            var index = Behaviours.FindLastIndex(b => Order(b) <= order);
            Behaviours.Insert(index + 1, behaviour);
        }

        private static int Order(MonoBehaviour behaviour) =>
            behaviour.GetType().GetCustomAttributes(typeof(DefaultExecutionOrder), true).Cast<DefaultExecutionOrder>().FirstOrDefault()?.order ?? 0;
        internal static void Unregister(MonoBehaviour behaviour) => Behaviours.Remove(behaviour);
        internal static void ApplicationQuit()
        {
            foreach (var b in Behaviours.ToArray()) b.RunApplicationQuit();
        }

        internal static void Register(IFrameTicker ticker) => Tickers.Add(ticker);
        internal static void Unregister(IFrameTicker ticker) => Tickers.Remove(ticker);

        internal static void ScheduleDestroy(Object target, float delay)
        {
            Destroys.Add((target, Time.time + delay));
        }

        public static void Frame()
        {
            Install();
            Pace();
            var now = Time.Clock.Elapsed.TotalSeconds;
            var elapsed = lastFrameStart < 0 ? 1f / 60f : (float)(now - lastFrameStart);
            lastFrameStart = now;
            Time.frameCount++;
            Time.unscaledDeltaTime = Mathf.Min(elapsed, Time.maximumDeltaTime);
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            Time.unscaledTime += Time.unscaledDeltaTime;
            Time.time += Time.deltaTime;

            Input.BeginFrame();
            RunStarts();

            fixedAccumulator += Time.deltaTime;
            // While FixedUpdate runs here, Time.deltaTime and Time.time keep their frame values,
            // whereas Unity returns fixedDeltaTime and fixedTime inside FixedUpdate.
            for (var steps = 0; fixedAccumulator >= Time.fixedDeltaTime && steps < 5; steps++)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                foreach (var b in Behaviours.ToArray()) b.RunFixedUpdate();
                RunScheduled(LoopPhase.FixedUpdate);
                ResumeCoroutines(c => c.Kind == WaitKind.FixedUpdate);
            }

            RunStarts();
            foreach (var b in Behaviours.ToArray()) b.RunUpdate();
            RunScheduled(LoopPhase.Update);
            ResumeCoroutines(c => c.ReadyAfterUpdate());
            Context.Pump();

            foreach (var b in Behaviours.ToArray()) b.RunLateUpdate();
            RunScheduled(LoopPhase.LateUpdate);
            foreach (var t in Tickers.ToArray()) t.Tick(Time.deltaTime);

            ResumeCoroutines(c => c.Kind == WaitKind.EndOfFrame);
            RunScheduled(LoopPhase.EndOfFrame);
            RunDestroys();
        }

        /// <summary>
        /// Runs frames until the condition holds or the timeout passes; false on timeout.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var limit = Time.realtimeSinceStartup + timeoutSeconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup > limit) return false;
                Frame();
            }
            return true;
        }

        private static void Pace()
        {
            if (lastFrameStart < 0) return;
            // With targetFrameRate at -1 or 0, frames are paced to 60 a second, whereas Unity's
            // desktop player at -1 runs as fast as it can unless vsync limits it.
            var fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            var wait = lastFrameStart + 1.0 / fps - Time.Clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        private static void RunStarts()
        {
            foreach (var b in Behaviours.ToArray()) b.RunStart();
        }

        private static void RunScheduled(LoopPhase phase)
        {
            var queue = Scheduled[phase];
            Action[] actions;
            lock (queue)
            {
                actions = queue.ToArray();
                queue.Clear();
            }
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void RunDestroys()
        {
            var due = Destroys.Where(d => d.due <= Time.time).ToList();
            Destroys.RemoveAll(d => d.due <= Time.time);
            foreach (var (target, _) in due) Object.DestroyImmediate(target);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine) => coroutine.Finish();

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in Coroutines.Where(c => c.Owner == owner && c.Root == routine).ToArray()) c.Finish();
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in Coroutines.Where(c => ReferenceEquals(c.Owner, owner)).ToArray()) c.Finish();
        }

        internal static void Remove(Coroutine coroutine) => Coroutines.Remove(coroutine);

        private static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var c in Coroutines.ToArray())
            {
                // A coroutine that yielded WaitForEndOfFrame in a frame where it already stepped
                // is skipped until the next frame's end, whereas Unity resumes it at the end of
                // that same frame.
                if (!c.Done && c.StepFrame != Time.frameCount && ready(c)) c.Step();
            }
        }
    }

    internal enum WaitKind { NextFrame, Seconds, RealtimeSeconds, EndOfFrame, FixedUpdate, Custom, AsyncOperation, Coroutine }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private float resumeAt;
        private CustomYieldInstruction custom;
        private AsyncOperation operation;
        private Coroutine awaited;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Root { get; }
        internal bool Done { get; private set; }
        internal WaitKind Kind { get; private set; }
        internal int StepFrame { get; private set; } = -1;

        internal bool ReadyAfterUpdate() => Kind switch
        {
            WaitKind.NextFrame => true,
            WaitKind.Seconds => Time.time >= resumeAt,
            WaitKind.Custom => !custom.keepWaiting,
            WaitKind.AsyncOperation => operation.isDone,
            WaitKind.Coroutine => awaited.Done,
            _ => false
        };

        internal void Finish()
        {
            Done = true;
            EngineLoop.Remove(this);
        }

        internal void Step()
        {
            StepFrame = Time.frameCount;
            while (!Done)
            {
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) Finish();
                    continue;
                }
                switch (top.Current)
                {
                    case CustomYieldInstruction c:
                        if (!c.keepWaiting) continue;
                        custom = c;
                        Kind = WaitKind.Custom;
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.Done) continue;
                        awaited = other;
                        Kind = WaitKind.Coroutine;
                        return;
                    case WaitForSeconds w:
                        resumeAt = Time.time + w.Seconds;
                        Kind = WaitKind.Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        Kind = WaitKind.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        Kind = WaitKind.FixedUpdate;
                        return;
                    case AsyncOperation op:
                        operation = op;
                        Kind = WaitKind.AsyncOperation;
                        return;
                    default:
                        Kind = WaitKind.NextFrame;
                        return;
                }
            }
        }
    }
}
