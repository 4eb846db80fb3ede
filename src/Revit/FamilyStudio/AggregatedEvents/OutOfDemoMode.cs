namespace Alreto.Revit.FamilyStudio.AggregatedEvents;

/// <summary>
///     Helper enum to decide that the application state how is it currently licensed
/// </summary>
public enum OutOfDemoMode
{
    /// <summary>
    ///     Application wasnt activated
    /// </summary>
    None,

    /// <summary>
    ///     Application was fully activated
    /// </summary>
    AllOutOfDemo,

    /// <summary>
    ///     Application was only partially activated
    /// </summary>
    PartiallyOutOfDemo
}
