using Alreto.Common.WPFEssentials.Dialogs.Services;
using Alreto.Revit.FamilyStudio.ViewModels;

namespace FamilyStudio.Tests;

/// <summary>
/// The "Family Already Exists" answers that FamilyStudioLoadingOptions hands back to Revit's load;
/// the options themselves bring the main window back (WPF), so they are not run here.
/// </summary>
public class FamilyLoadingTests
{
    private sealed class Window : IDialogWindow
    {
        public DialogResults? Result;
        public Task<DialogResults> CompletedResult => Task.FromResult(Result.Value);
        public void SetDialogResult(DialogResults result) => Result = result;
        public object DataContext { get; set; }
        public void Show() { }
    }

    [Fact]
    public void EachAnswerClosesTheDialogWithWhatRevitIsTold()
    {
        var dialog = new FamilyLoadingViewModel("Family Already Exists");
        (DialogResults?, bool) Answer(System.Windows.Input.ICommand command)
        {
            var window = new Window();
            command.Execute(window);
            return (window.Result, dialog.OverwriteParameterValues);
        }

        Assert.Equal((DialogResults.Yes, true), Answer(dialog.OverwriteCommand));
        Assert.Equal((DialogResults.Yes, false), Answer(dialog.KeepParameterValuesCommand));
        Assert.Equal(DialogResults.Cancel, Answer(dialog.CloseCommand).Item1);
    }
}
