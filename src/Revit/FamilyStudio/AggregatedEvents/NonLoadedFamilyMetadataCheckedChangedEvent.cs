/*
 * Event payload naming a symbol and its path, both as plain strings.
 */
namespace Alreto.Revit.FamilyStudio.AggregatedEvents
{
    public class NonLoadedFamilyMetadataCheckedChangedEvent
    {
        public string SymbolName { get; set; }
        public string SymbolPath { get; set; }
    }
}
