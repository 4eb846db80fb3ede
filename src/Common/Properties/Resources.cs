namespace Alreto.Common.Properties
{
    /// <summary>
    /// Its callers only take the name of Default, as a message box title.
    /// </summary>
    internal static class Resources
    {
        internal const string Default = nameof(Default);
    }
}
