using Alreto.Revit.FamilyStudio.Models;
using Alreto.Revit.FamilyStudio.Persistence.DB;
using Newtonsoft.Json;

namespace Alreto.Revit.FamilyStudio.Abstract;

/// <summary>
///     Defines the representation of a <see cref="IFamily" />
/// </summary>
public interface IFamily : ITaggedElement, IElement, IPicBasedElement
{
    /// <summary>
    ///     Defines whether the family is shared. read only, as you need to open the family doc in order to undestand if its a
    ///     shared parameter
    /// </summary>
    [JsonIgnore]
    bool SharedSource { get; set; }

    /// <summary>
    ///     The category of the family
    /// </summary>
    string Category { get; }

    /// <summary>
    ///     The version of the family
    /// </summary>
    string Version { get; }

    /// <summary>
    ///     The last modified date of the family
    /// </summary>
    DateTime ModifiedDate { get; }

    /// <summary>
    ///     A collection of <see cref="IFamilySymbol" />
    /// </summary>
    [JsonConverter(typeof(ConcreteCollectionTypeConverter<List<IFamilySymbol>, FamilySymbolObject, IFamilySymbol>))]
    List<IFamilySymbol> FamilyTypes { get; }
}
