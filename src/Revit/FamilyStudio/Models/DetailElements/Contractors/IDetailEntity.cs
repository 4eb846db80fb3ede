/*
 * Contract for a view entry in the data grid. It joins the Revit entity, hash, grid item and base
 * element contracts and adds filtering, tags and load state.
 */
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Services.Filtration.DetailElements;
using System.Collections.ObjectModel;

namespace Alreto.Revit.FamilyStudio.Models.DetailElements.Contractors;

public interface IDetailEntity : IRevitEntity, IHash, Models.Contractors.IDataGridItem, Base.IBaseElement
{ 
    /// <summary>
    /// This is a flags enum, so several filter kinds can be combined.
    /// </summary>
    FilterViewGuideEnum ViewFilter { get; set; }

    bool CanCreateElement { get; }

    bool IsContentLoadedToProject { get; }

    DetailElementType DetailElementType { get; set; }

    void SetTrueIsContentLoaded();

    ObservableCollection<string> Tags { get; set; }
    string DocumentOwnerName { get; set; }

    public ReadOnlyDictionary<string, string> ViewParameters { get; set; }
}
