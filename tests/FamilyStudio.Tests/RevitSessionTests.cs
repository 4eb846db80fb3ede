/*
 * Exercises the add-in's Revit plumbing on a fresh RevitSession per test: work queued into a
 * transaction through RevitContextUtilities, the external event draining the handler's function
 * pipe, RevitCentral after its data is disposed, and the warning collector hooked to
 * FailuresProcessing. Static state such as RevitCentral.Data and RevitWarningCollector.Instance is
 * shared, and tests run one at a time under the assembly's collection setting.
 */
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Alreto.Common.RevitExtender.Discards;
using Alreto.Revit.PluginsInfo;
using Autodesk.Revit.DB;

namespace FamilyStudio.Tests;

public class RevitContextTests
{
    [Fact]
    public async Task WorkQueuedForRevitRunsInATransactionThatRollsBackOnFailure()
    {
        var session = new RevitSession();
        var family = session.Document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        var symbol = family.AddSymbol("120x60");

        // Each call gets its own Rename transaction. Only the first reports success, so only
        // 140x70 is kept and the two later renames are rolled back.
        var renamed = await RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
        {
            symbol.Name = "140x70";
            return new GenericDoableOperationResult<bool> { OperationSucceeded = true };
        }, session.Document, "Rename");
        var refused = await RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
        {
            symbol.Name = "160x80";
            return new GenericDoableOperationResult<bool> { OperationSucceeded = false };
        }, session.Document, "Rename");
        var thrown = await RevitContextUtilities.DoInRevitContextWithTransactionAsync<GenericDoableOperationResult<bool>>(() =>
        {
            symbol.Name = "180x90";
            throw new InvalidOperationException("boom");
        }, session.Document, "Rename");

        Assert.True(renamed.OperationSucceeded);
        Assert.False(refused.OperationSucceeded);
        Assert.False(thrown.OperationSucceeded);
        // The throwing delegate does not escape the await; its exception comes back as the inner
        // exception of the result's Exception.
        Assert.IsType<InvalidOperationException>(thrown.Exception.InnerException);
        Assert.Equal("140x70", symbol.Name);
        // The module initializer redirected XDG_CONFIG_HOME before any test ran, so the app data
        // folder lies under the run's temporary root.
        Assert.StartsWith(RevitSession.Root, PluginsInfo.GetAlretoFamilyAppDataFolderPath("2024"));
    }

    [Fact]
    public async Task AfterTheWindowClosesClosingTheLastDocumentNoLongerReachesTheAddIn()
    {
        var session = new RevitSession();
        var house = session.UiApp.ActivateDocument(session.Document, session.Document.AddView(ViewType.FloorPlan, "Level 1"));
        var office = session.Application.CreateProjectDocument("Office");
        session.UiApp.ActivateDocument(office, office.AddView(ViewType.FloorPlan, "Level 1"));
        // Switching back and forth leaves Office active, so the first SaveAndClose closes Office
        // and the second closes House, the last open document.
        session.UiApp.ActivateDocument(session.Document);
        session.UiApp.ActivateDocument(office);
        var reached = 0;
        session.Central.UIAppStatusChanged += (_, _) => reached++;

        // As FamilyStudioView_Closing releases Revit.
        await RevitContextUtilities.DoInRevitContextAsync(() =>
        {
            RevitCentral.Data.Dispose();
            return new GenericDoableOperationResult<bool> { OperationSucceeded = true };
        });
        session.UiApp.ActiveUIDocument.SaveAndClose();
        house.SaveAndClose();

        // Once RevitCentral.Data is disposed, neither close may raise UIAppStatusChanged.
        Assert.Equal(0, reached);
    }

    [Fact]
    public void WorkAddedToThePipeReadBeforeARunIsRunByTheNextRun()
    {
        var session = new RevitSession();
        var ran = false;

        // A worker thread reads the pipe, then Revit runs the queued work before the worker adds to it.
        var pipe = session.Handler.FunctionPipe;
        // The pipe reference is taken before the first run, and the second Raise must still drain
        // that same pipe.
        session.ExternalEvent.Raise();
        pipe.Add(() => ran = true);
        session.ExternalEvent.Raise();

        Assert.True(ran);
    }

    [Fact]
    public void TheWarningCollectorTakesTheWarningsOfACommitAndLeavesItsErrorsToRevit()
    {
        var session = new RevitSession();
        // The collector is a shared singleton. It is cleared here and at the end so other tests'
        // warnings never mix in.
        RevitWarningCollector.Instance.ClearCollector();
        session.Application.FailuresProcessing += RevitWarningCollector.Instance.FailuresProcessing;

        using (var transaction = new Transaction(session.Document, "Place"))
        {
            transaction.Start();
            session.Document.PostFailure(new FailureMessage(new FailureDefinitionId(Guid.NewGuid()), "Elements overlap."));
            // Only this failure is set to Error; the first keeps its default severity and is the
            // one collected.
            session.Document.PostFailure(new FailureMessage(new FailureDefinitionId(Guid.NewGuid()), "A wall is broken.") { Severity = FailureSeverity.Error });
            transaction.Commit();
        }

        Assert.Equal(new[] { "Elements overlap." }, RevitWarningCollector.Instance.GetAllWarnings().Select(w => w.Message));
        RevitWarningCollector.Instance.ClearCollector();
    }
}
