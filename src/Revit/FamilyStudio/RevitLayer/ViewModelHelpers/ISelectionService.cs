using System.Collections;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Alreto.Revit.FamilyStudio.RevitLayer.ViewModelHelpers
{
    /// <summary>
    /// Service designed for handling main view model selection process
    /// </summary>
    /// <typeparam name="T">Inherits observable object from mvvmtoolkit</typeparam>
    public interface ISelectionService<T> where T : ObservableObject
    {
        /// <summary>
        /// SelectedViewModel and SelectedList are set together, and each change raises
        /// SelectionChanged.
        /// </summary>
        T SelectedViewModel { get; set; }

        IList SelectedList { get; set; }

        event EventHandler<SelectionChangedEventArgs<T>> SelectionChanged;
    }
}
