using System.Runtime.CompilerServices;
using Alreto.Common.RevitAPI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FamilyStudio.Tests;

/// <summary>
/// A Revit session on the stand-in, joined to the add-in as its start joins it: the request handler,
/// the external event and RevitCentral. The user folders the add-in writes to point into one temporary
/// folder for the whole test run.
/// </summary>
internal sealed class RevitSession
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "familystudio-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void RedirectUserFolders()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "tmp"));
        Directory.CreateDirectory(Path.Combine(Root, "tmp"));
    }

    public RevitSession(string title = "House", string version = "2024")
    {
        Application = new Application(version);
        UiApp = new UIApplication(Application);
        Document = Application.CreateProjectDocument(title);
        UiDoc = UiApp.ActivateDocument(Document);
        Handler = new RevitRequestHandler("Tests");
        ExternalEvent = ExternalEvent.Create(Handler);
        Central = RevitCentral.CreateCentralConfiguration(UiApp, ExternalEvent, Handler);
    }

    public Application Application { get; }
    public UIApplication UiApp { get; }
    public Document Document { get; }
    public UIDocument UiDoc { get; }
    public RevitRequestHandler Handler { get; }
    public ExternalEvent ExternalEvent { get; }
    public RevitCentral Central { get; }

    /// <summary>A folder of its own under the run's temporary root.</summary>
    public static string NewFolder(string name)
    {
        var path = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(path);
        return path;
    }
}
