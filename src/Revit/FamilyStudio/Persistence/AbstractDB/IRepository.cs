namespace Alreto.Revit.FamilyStudio.Persistence.AbstractDB;

/// <summary>
/// Defines the representation of a <see cref="IRepository{T1, T2}"/>
/// </summary>
/// <typeparam name="T1">
/// The type of the Entity
/// </typeparam>
/// <typeparam name="T2">
/// The type of the Entity Id
/// </typeparam>
public interface IRepository<T1, T2>
    where T1 : class
{
    /// <summary>
    /// Returns every entity across all directories.
    /// </summary>
    List<T1> GetAll();

    T1 Get(T2 id);

    T1 Get(Predicate<T1> predicate);

    /// <summary>
    /// Returns only the entities stored under the given directory.
    /// </summary>
    List<T1> GetAll(DirectoryPath path);

    /// <summary>
    /// Insert, Replace and Remove act on the entries of one directory.
    /// </summary>
    void Insert(IEnumerable<T1> item, DirectoryPath path);

    void Replace(IEnumerable<T1> item, DirectoryPath path);

    void Remove(IEnumerable<T1> item, DirectoryPath path);
    void Remove(DirectoryPath path);

    /// <summary>
    /// Marks a path as read only.
    /// </summary>
    void AddReadOnly(string path);

    void RemoveReadOnly(string path);

    /// <summary>
    /// Moves the stored entries of the given directory.
    /// </summary>
    void Move(DirectoryPath path);
}
