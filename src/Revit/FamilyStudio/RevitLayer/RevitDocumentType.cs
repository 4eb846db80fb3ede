/*
 * Kind of Revit document: project or family.
 */
namespace Alreto.Revit.FamilyStudio.RevitLayer
{
    public enum RevitDocumentType
    {
        Project,
        Family
    }
}
