using Alreto.Revit.FamilyStudio.Models.Filtration;

namespace Alreto.Revit.FamilyStudio.Services.Filtration.Contractors;

/// <summary>
/// Defines the contract for filter configuration which should be used for general filter configuration
/// </summary>
/// <typeparam name="T">
/// Represents the T item
/// </typeparam>
/// <typeparam name="TType">
/// Represents the Enum TType
/// </typeparam>
public interface IFilterConfiguration<T, TType>
{
    /// <summary>
    ///  Represents the retrieved filter configurations
    /// </summary>
    /// <returns></returns>
    CriteriaFilter<T, TType>[] GetFilterConfiguration();
}
