namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Defines the representation of an element which has a preview image
/// </summary>
public interface IPicBasedElement : IElement
{
    /// <summary>
    ///     The path o the preview image
    /// </summary>
    string IconPath { get; set; }
}
