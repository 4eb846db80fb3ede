/*
 * Parameter value with one slot per storage kind, plus StorageType naming the kind that holds the
 * value and DisplayType for display.
 */
namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Revit element Paramter Value
/// </summary>
public interface IParameterValue
{
    int ElementID { get; set; }
    int IntegerValue { get; set; }
    double DoubleValue { get; set; }
    string StringValue { get; set; }
    ParameterDisplayAs DisplayType { get; set; }
    ParameterValueType StorageType { get; set; }
}
