using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Newtonsoft.Json;

namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Defines the representation of a <see cref="IFamilySymbol" />
/// </summary>
public interface IFamilySymbol : IElement
{
    /// <summary>
    ///     The family to which this type belongs
    /// </summary>
    [JsonConverter(typeof(ConcreteTypeConverter<FamilyObject>))]
    IFamily Family { get; }

    /// <summary>
    ///     The collection type parameters
    /// </summary>
    [JsonConverter(typeof(ConcreteCollectionTypeConverter<List<IParameter>, ParameterObject, IParameter>))]
    List<IParameter> Parameters { get; }
}
