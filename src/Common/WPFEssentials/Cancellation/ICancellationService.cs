/*
 * Contract for a cancellation flag that can be requested, reset, polled, or checked by a call that
 * throws.
 */
namespace Alreto.Common.WPFEssentials.Cancellation
{
    public interface ICancellationService
    {
        void Cancel();

        void Reset();

        void ThrowOnCancellation();

        bool IsCancellationRequested();
    }
}
