namespace Alreto.Revit.FamilyStudio.Models.Base;

/// <summary>
/// Marks the items that the filtration services filter (views and families); no member is
/// read through it.
/// </summary>
public interface IBaseElement
{
}
