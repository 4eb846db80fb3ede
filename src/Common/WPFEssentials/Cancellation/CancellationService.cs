/*
 * Wraps one replaceable CancellationTokenSource so callers can request cancellation, poll for it,
 * or throw on it. Reset then prepares the service for the next run of work.
 */
using System.Threading;

namespace Alreto.Common.WPFEssentials.Cancellation
{
    internal class CancellationService : ICancellationService
    {
        private CancellationTokenSource _cts;

        public CancellationService()
        {
            _cts = new CancellationTokenSource();
        }

        public void Cancel()
        {
            _cts.Cancel();
        }

        public void Reset()
        {
            // The old source is disposed and a fresh one created, so a Cancel issued before Reset
            // does not carry over into the next run.
            _cts.Dispose();
            _cts = new CancellationTokenSource();
        }
        public bool IsCancellationRequested()
        {
            return _cts.IsCancellationRequested;
        }
        public void ThrowOnCancellation()
        {
            _cts.Token.ThrowIfCancellationRequested();
        }
    }
}
