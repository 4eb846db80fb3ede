using Alreto.Revit.FamilyStudio;
using Alreto.Revit.PluginsInfo;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;

namespace FamilyStudio.Tests;

/// <summary>
/// Past the no-document check the command starts the host, whose container registers the WPF
/// views; Mono has no PresentationFramework, so those steps are checked by reading.
/// </summary>
public class StartTests
{
    [Fact]
    public void TheRibbonButtonRunsTheCommand()
    {
        var controlled = new UIControlledApplication(new Application("2024"));

        Assert.Equal(Result.Succeeded, new FamilyStudioApplication().OnStartup(controlled));
        var panel = controlled.GetRibbonPanels().Single(p => p.Name == PluginsInfo.AlretoFamilyStudioName);
        var button = Assert.IsType<PushButton>(Assert.Single(panel.GetItems()));
        Assert.Equal(typeof(FamilyStudioCommand).FullName, button.ClassName);
        Assert.Equal(typeof(FamilyStudioCommand).Assembly.Location, button.AssemblyName);
    }

    [Fact]
    public void WithoutAnOpenDocumentTheCommandSaysSo()
    {
        var message = string.Empty;
        var result = new FamilyStudioCommand().Execute(new ExternalCommandData(new UIApplication(new Application("2024"))), ref message, new ElementSet());

        Assert.Equal(Result.Failed, result);
        Assert.Contains("Open a project", message);
    }
}
