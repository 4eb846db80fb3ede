using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Newtonsoft.Json;

namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Defines the representation of a <see cref="IParameter" />
/// </summary>
public interface IParameter
{
    /// <summary>
    ///     The name of the parameter
    /// </summary>
    string Name { get; }

    /// <summary>
    ///     The type of the revit entity
    /// </summary>
    RevitEntityType Type { get; }

    /// <summary>
    ///     Returns wheter the value can be changed
    /// </summary>
    bool IsReadOnly { get; }

    /// <summary>
    ///     The value of the parameter
    /// </summary>
    [JsonConverter(typeof(ConcreteTypeConverter<ParameterValueObject>))]
    IParameterValue Value { get; }

    /// <summary>
    ///     A method to set the value string
    /// </summary>
    /// <param name="value">
    ///     The value to set
    /// </param>
    void Set(string value);

    /// <summary>
    ///     A method to set the value element id
    /// </summary>
    /// <param name="id">
    ///     The value to set
    /// </param>
    void SetElementId(int id);

    /// <summary>
    ///     A method the set the value double
    /// </summary>
    /// <param name="value">
    ///     The value to set
    /// </param>
    void Set(double value);

    /// <summary>
    /// Sets an integer value, next to the string, double and element id overloads.
    /// </summary>
    void Set(int value);

    /// <summary>
    /// Ignored by JSON, so it is computed each time and never read from storage.
    /// </summary>
    [JsonIgnore] bool HasEmptyValue { get; }
}
