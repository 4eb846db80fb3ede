using Autodesk.Revit.DB;

namespace Alreto.Revit.FamilyStudio.RevitLayer.RevitEvents
{
    /// <summary>
    /// When copied elements bring types whose names the destination already has, the
    /// destination's types are used and the copy goes on.
    /// </summary>
    internal class CopyNameHandler : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) => DuplicateTypeAction.UseDestinationTypes;
    }
}
