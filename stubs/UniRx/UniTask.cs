// Replacement for UniRx.Async (UniTask): awaitable tasks with async method builders over Task,
// frame-based Yield on the engine loop, real-time Delay, and awaiting engine async operations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace UniRx.Async
{
    public enum PlayerLoopTiming
    {
        Initialization = 0,
        EarlyUpdate = 1,
        FixedUpdate = 2,
        PreUpdate = 3,
        Update = 4,
        PreLateUpdate = 5,
        PostLateUpdate = 6
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task task;

        public UniTask(Task task) { this.task = task; }

        public static UniTask CompletedTask => default;

        public bool IsCompleted => task == null || task.IsCompleted;

        public Task AsTask() => task ?? Task.CompletedTask;

        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        public static implicit operator UniTask(Task task) => new UniTask(task);

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask FromException(Exception e) => new UniTask(Task.FromException(e));

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        /// <summary>
        /// Waits in real time, then resumes in the given phase of a later frame, however short the
        /// delay; a cancelled token throws OperationCanceledException.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            DelayCore(delayTimeSpan, delayTiming, cancellationToken);

        /// <summary>
        /// Waits with Task.Delay on the wall clock whatever ignoreTimeScale says, so Time.timeScale
        /// never stretches or pauses it, while UniTask by default counts scaled game time.
        /// </summary>
        private static async UniTask DelayCore(TimeSpan delay, PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            if (delay.TotalMilliseconds >= 1) await Task.Delay(delay, cancellationToken);
            await Yield(timing);
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Resumes in the given phase of a later frame of the engine loop.
        /// </summary>
        public static YieldAwaitable Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update) => new YieldAwaitable(timing);

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) => WhenAll((IEnumerable<UniTask<T>>)tasks);

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) =>
            new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask<(T1, T2)> WhenAll<T1, T2>(UniTask<T1> task1, UniTask<T2> task2) => Both(task1, task2);

        private static async UniTask<(T1, T2)> Both<T1, T2>(UniTask<T1> task1, UniTask<T2> task2)
        {
            await Task.WhenAll(task1.AsTask(), task2.AsTask());
            return (task1.AsTask().Result, task2.AsTask().Result);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> task;
        private readonly T result;

        public UniTask(Task<T> task)
        {
            this.task = task;
            result = default;
        }

        public UniTask(T result)
        {
            task = null;
            this.result = result;
        }

        public bool IsCompleted => task == null || task.IsCompleted;

        public Task<T> AsTask() => task ?? Task.FromResult(result);

        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();

        public UniTask ContinueWith(Action<T> continuationFunction) => Continue(this, continuationFunction);

        private static async UniTask Continue(UniTask<T> task, Action<T> continuationFunction) => continuationFunction(await task);

        public static implicit operator UniTask(UniTask<T> task) => new UniTask(task.AsTask());

        public static implicit operator UniTask<T>(Task<T> task) => new UniTask<T>(task);
    }

    public readonly struct YieldAwaitable
    {
        private readonly PlayerLoopTiming timing;

        public YieldAwaitable(PlayerLoopTiming timing) { this.timing = timing; }

        public Awaiter GetAwaiter() => new Awaiter(timing);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly PlayerLoopTiming timing;

            public Awaiter(PlayerLoopTiming timing) { this.timing = timing; }

            public bool IsCompleted => false;

            public void GetResult() { }

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => EngineLoop.Schedule(ToPhase(timing), continuation);

            /// <summary>
            /// Only four phases exist here: Initialization, EarlyUpdate, PreUpdate and Update all
            /// resume in Update, where UniTask resumes in each of those phases of the player loop.
            /// </summary>
            private static LoopPhase ToPhase(PlayerLoopTiming timing) => timing switch
            {
                PlayerLoopTiming.FixedUpdate => LoopPhase.FixedUpdate,
                PlayerLoopTiming.PreLateUpdate => LoopPhase.LateUpdate,
                PlayerLoopTiming.PostLateUpdate => LoopPhase.EndOfFrame,
                _ => LoopPhase.Update
            };
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder inner;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(inner.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            inner.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);

        public void SetResult() => inner.SetResult();

        public void SetException(Exception exception) => inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            inner.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> inner;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { inner = AsyncTaskMethodBuilder<T>.Create() };

        public UniTask<T> Task => new UniTask<T>(inner.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            inner.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);

        public void SetResult(T result) => inner.SetResult(result);

        public void SetException(Exception exception) => inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            inner.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public static class UniTaskExtensions
    {
        public static TaskAwaiter<T[]> GetAwaiter<T>(this IEnumerable<Task<T>> tasks) => Task.WhenAll(tasks).GetAwaiter();

        public static TaskAwaiter<T[]> GetAwaiter<T>(this IEnumerable<UniTask<T>> tasks) => UniTask.WhenAll(tasks).GetAwaiter();

    }

    public static class UnityAsyncExtensions
    {
        /// <summary>
        /// Steps the coroutine once a frame in the given phase; a cancelled token throws
        /// OperationCanceledException.
        /// </summary>
        public static async UniTask ConfigureAwait(this System.Collections.IEnumerator enumerator,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var stack = new Stack<System.Collections.IEnumerator>();
            stack.Push(enumerator);
            while (stack.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is System.Collections.IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                // Any yielded value other than a nested enumerator, WaitForSeconds and
                // AsyncOperation among them, waits one frame only, whereas UniTask waits these
                // out.
                await UniTask.Yield(timing);
            }
        }

        public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation operation) =>
            new UnityWebRequestAwaiter(operation);

        /// <summary>
        /// Completes with the request when it is done; a cancelled token aborts the request and
        /// throws OperationCanceledException.
        /// </summary>
        public static UniTask<UnityWebRequest> ConfigureAwait(this UnityWebRequestAsyncOperation operation,
            IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellation = default)
        {
            // Progress is reported only once, as 1 on completion, and timing is not used, whereas
            // UniTask reports the request's progress every frame in the given phase.
            var source = new TaskCompletionSource<UnityWebRequest>();
            var registration = cancellation.Register(() =>
            {
                operation.webRequest.Abort();
                source.TrySetCanceled(cancellation);
            });
            operation.completed += _ =>
            {
                registration.Dispose();
                progress?.Report(1f);
                source.TrySetResult(operation.webRequest);
            };
            return new UniTask<UnityWebRequest>(source.Task);
        }

        public readonly struct UnityWebRequestAwaiter : INotifyCompletion
        {
            private readonly UnityWebRequestAsyncOperation operation;

            public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation operation) { this.operation = operation; }

            public bool IsCompleted => operation.isDone;

            public UnityWebRequest GetResult() => operation.webRequest;

            public void OnCompleted(Action continuation) => operation.completed += _ => continuation();
        }

        public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation operation) => new AsyncOperationAwaiter(operation);

        public readonly struct AsyncOperationAwaiter : INotifyCompletion
        {
            private readonly AsyncOperation operation;

            public AsyncOperationAwaiter(AsyncOperation operation) { this.operation = operation; }

            public bool IsCompleted => operation.isDone;

            public void GetResult() { }

            public void OnCompleted(Action continuation) => operation.completed += _ => continuation();
        }
    }
}
