using Alreto.Common.WPFEssentials.EventAggregation;
using Alreto.Common.WPFEssentials.Extendables;
using Alreto.Common.WPFEssentials.Services;
using System.Threading;

namespace FamilyStudio.Tests;

public class ProgressTests
{
    private sealed class Owner : ProgressableObject
    {
        public Owner(IProgressServiceLocator locator) : base(new EventAggregator(), null, null, locator) { }
        public void PressCancel() => Cancel();
    }

    private sealed class InlineContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => d(state);
    }

    [Fact]
    public void ProgressShowsReportsAndCancels()
    {
        var locator = new GenericProgressServiceLocator();
        var owner = new Owner(locator);
        var progress = locator.GetProgressService(typeof(Owner));
        var cancellation = locator.GetCancellationService(typeof(Owner));

        // Progress<T> posts to the captured context; run its callbacks inline as the UI thread would.
        SynchronizationContext.SetSynchronizationContext(new InlineContext());
        progress.Activate();
        progress.GetReporter().Report(new UpdatableProgress { UpdatablesDone = 3, UpdatableTotalCount = 12, UpdatableName = "families", StatusMessage = "Scanning" });
        Assert.True(owner.ProgressVM.IsVisible);
        Assert.Equal(25, owner.ProgressVM.ProgressValue);
        Assert.Equal("3 of 12 families", owner.ProgressVM.StringValue);

        progress.MakeCancellable();
        Assert.False(owner.ProgressVM.IsCancellable);
        progress.CanCancel = true;
        progress.MakeCancellable();
        Assert.True(owner.ProgressVM.IsCancellable);

        owner.PressCancel();
        Assert.True(cancellation.IsCancellationRequested());
        Assert.False(owner.ProgressVM.IsVisible);
    }
}
