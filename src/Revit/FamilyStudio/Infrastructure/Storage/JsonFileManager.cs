namespace Alreto.Revit.FamilyStudio.Infrastructure.Storage;

/// <summary>
/// Registered in Host but used by nothing; JSON files are read and written by CacheJsonFile,
/// ValidateJsonStorage, JSONCollection and LoadableElementPropertiesCacher.
/// </summary>
public class JsonFileManager
{
}
