/*
 * Holds a single tag name attached to a family.
 */
namespace Alreto.Revit.FamilyStudio.Models
{
    public class FamilyTag
    {
        public string Name { get; set; }
    }
}
