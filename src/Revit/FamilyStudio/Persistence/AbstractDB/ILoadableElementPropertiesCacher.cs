using System.Drawing;
using Alreto.Common.RevitExtender;

namespace Alreto.Revit.FamilyStudio.Persistence.AbstractDB;

/// <summary>
/// Defines the representation of a <see cref="ILoadableElementPropertiesCacher"/>
/// </summary>
public interface ILoadableElementPropertiesCacher
{
    /// <summary>
    /// Create a thumbnail for an element
    /// </summary>
    /// <param name="elementName">
    /// The name of the element
    /// </param>
    /// <param name="loadThumbnailFunc">
    /// A delegate function to load the thumbnail
    /// </param>
    /// <param name="updateValue">
    /// Defines whether the thumbnail should be updated, when a path for that thumbnail exists
    /// </param>
    /// <returns>
    /// The task of the operation, which when finalized returns the same image which was inserted into the cache
    /// </returns>
    Task<GenericDoableOperationResult<Image>> CreateThumbnail(
        string elementName,
        Func<string, Task<GenericDoableOperationResult<Image>>> loadThumbnailFunc,
        bool updateValue = false);

    /// <summary>
    /// Get the thumbnail
    /// </summary>
    /// <param name="elementName">
    /// The name of the element
    /// </param>
    /// <returns>
    /// The imgage stored in cache for that element, if no thumbnail exists, null is returned
    /// </returns>
    Image GetThumbnail(string elementName);

    /// <summary>
    /// Takes the image path from the delegate, unlike CreateThumbnail, which loads the image
    /// itself.
    /// </summary>
    GenericDoableOperationResult<Image> CreateCustomThumbnail(string elementName, Func<GenericDoableOperationResult<string>> loadCustomThumbnailFunc, bool replace = false);

    Image GetCustomThumbnail(string elementName);

    /// <summary>
    /// Returns the stored image path rather than the image.
    /// </summary>
    string GetCustomThumbnailPath(string elementName);

    /// <summary>
    /// Create custom tags for elements
    /// </summary>
    /// <param name="elementName">
    /// The name of the element
    /// </param>
    /// <param name="loadTagsFunc">
    /// A delegate function to load the tags
    /// </param>
    /// <param name="replace">
    /// Defines whether the tags should be updated, when they already exist
    /// </param>
    /// <returns>
    /// The result of the operation, which holds the tags inserted into the cache
    /// </returns>
    GenericDoableOperationResult<List<string>> CreateTags(
        string elementName,
        Func<GenericDoableOperationResult<List<string>>> loadTagsFunc,
        bool replace = false);

    /// <summary>
    /// Get custom tags collection
    /// </summary>
    /// <param name="elementName">
    /// The name of the element
    /// </param>
    /// <returns>
    /// The custom tags collection 
    /// </returns>
    List<string> GetTags(string elementName);

    /// <summary>
    /// A method to delete path to cached items
    /// </summary>
    void Delete();
}
