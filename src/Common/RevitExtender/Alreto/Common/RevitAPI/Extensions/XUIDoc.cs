/*
 * Probe that queues a no-op through RevitContextUtilities; awaiting it shows whether Revit is
 * running queued context work.
 */
using Autodesk.Revit.UI;
using Alreto.Common.RevitAPI;
using System.Threading.Tasks;

namespace Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions
{
    static internal class XUIDoc
    {
        public static Task<GenericDoableOperationResult> CheckRevitPipeLine(this UIDocument uiDoc)
        {
            return RevitContextUtilities.DoInRevitContextAsync(delegate
            {
                return new GenericDoableOperationResult
                {
                    OperationSucceeded = true
                };
            });
        }
    }
}
