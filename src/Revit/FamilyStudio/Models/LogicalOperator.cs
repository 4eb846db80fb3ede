/*
 * Logical operators And and Or, plus None for no combination.
 */
namespace Alreto.Revit.FamilyStudio.Models
{
    public enum LogicalOperator
    {
        And,
        Or,
        None
    }

}
