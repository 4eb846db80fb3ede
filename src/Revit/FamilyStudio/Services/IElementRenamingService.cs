using Alreto.Common.RevitExtender;
using Alreto.Revit.FamilyStudio.Abstract;

namespace Alreto.Revit.FamilyStudio.Services;

/// <summary>
///     Defines the representation of a <see cref="IElementRenamingService{T}" />
/// </summary>
/// <typeparam name="T">
///     The type which should be renamed
/// </typeparam>
public interface IElementRenamingService<T> where T : IElement
{
    /// <summary>
    ///     Rename a given element
    /// </summary>
    /// <param name="element">
    ///     The element to be renamed
    /// </param>
    /// <param name="value">
    ///     The new name of the element
    /// </param>
    /// <returns>
    ///     A <see cref="GenericDoableOperationResult" /> that represents whether the operation was successfull,
    ///     also contains a list of possible errors
    /// </returns>
    public Task<GenericDoableOperationResult> Rename(T element, string value);
}
