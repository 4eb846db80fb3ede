/*
 * Filter rule contract that returns a List built from an input sequence.
 */
namespace Alreto.Revit.FamilyStudio.Models;

internal interface IFilterRule<T>
{
    List<T> ApplyRule(IEnumerable<T> predicatedTarget);
}
