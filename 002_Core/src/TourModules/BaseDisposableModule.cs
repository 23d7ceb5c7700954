/*
 * Gives derived modules a shared CompositeDisposable for Rx subscriptions and a cancellation
 * token. Disposing a module releases the subscriptions and then cancels the token, which IsCancel
 * reports from then on. The file also declares an exception type for aborting on interruption.
 */
namespace Core.TourModules
{
    using System;
    using System.Threading;
    using UniRx;
    
    public abstract class BaseDisposableModule : IDisposable
    {
        protected readonly CompositeDisposable compositeDisposable;
        protected readonly CancellationTokenSource cancellationTokenSource;
        
        protected CancellationToken Token => cancellationTokenSource.Token;
        protected bool IsCancel => cancellationTokenSource.IsCancellationRequested;

        protected BaseDisposableModule()
        {
            compositeDisposable = new CompositeDisposable();
            cancellationTokenSource = new CancellationTokenSource();
        }


        /// <summary>
        /// An override that skips base.Dispose leaves the subscriptions alive and the token
        /// uncancelled.
        /// </summary>
        public virtual void Dispose()
        {
            compositeDisposable.Dispose();
            cancellationTokenSource.Cancel();
        }
    }
    
        
    public class InterruptionAbortException : Exception
    {
        public InterruptionAbortException()
        {
        }

        public InterruptionAbortException(string message) : base(message)
        {
        }
    }
}
