/*
 * Gathers Revit warnings into one shared collector, created on first use, when FailuresProcessing
 * is attached as the handler for Revit's failure processing. Each warning it records carries the
 * current ProcessedElementName, so that name has to be set before the failures are raised for the
 * tag to match. Callers then read GetAllWarnings and call ClearCollector between runs.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using System.Collections.Generic;
using System.Linq;

namespace Alreto.Common.RevitExtender.Discards
{
    internal sealed class RevitWarningCollector
    {
        public static RevitWarningCollector Instance
        {
            get
            {
                // The check outside the lock skips locking once the instance exists. The second
                // check inside the lock stops two threads from each creating an instance.
                if (_instance != null)
                    return _instance;

                lock (SyncRoot)
                {
                    if (_instance == null)
                        _instance = new RevitWarningCollector();
                }
                return _instance;
            }
        }

        private static RevitWarningCollector _instance;

        private static readonly object SyncRoot = new();

        private RevitWarningCollector() { }
        public string ProcessedElementName { get; set; } = "Family";
        /// <summary>
        /// RevitWarning is a struct with default field-by-field equality, so an added warning is
        /// dropped only when every field, including CreateDateTime, equals an existing one.
        /// </summary>
        private HashSet<RevitWarning> RevitWarnings { get; set; } = new HashSet<RevitWarning>();

        public void AddWarning(RevitWarning revitWarning)
        {
            RevitWarnings.Add(revitWarning);
        }

        /// <summary>
        /// Returns the live set, not a copy, so later AddWarning calls show up in it until
        /// ClearCollector swaps in a new set.
        /// </summary>
        public HashSet<RevitWarning> GetAllWarnings()
        {
            return RevitWarnings;
        }

        public void ClearCollector()
        {
            // The set is replaced rather than cleared, so a set already handed out by
            // GetAllWarnings keeps its warnings.
            if (RevitWarnings.Any())
            {
                RevitWarnings = new HashSet<RevitWarning>();
            }
        }

        /// <summary>
        /// Records each warning and then deletes it. Only warnings can be deleted this way, so
        /// failures of any other severity are left to Revit's own failure processing.
        /// </summary>
        public void FailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor failuresAccessor = e.GetFailuresAccessor();
            IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();
            if (!failureMessages.Any())
                return;

            foreach (FailureMessageAccessor failureMessage in failureMessages)
            {
                if (failureMessage.GetSeverity() != FailureSeverity.Warning)
                    continue;

                FailureDefinitionId failureDefinitionId = failureMessage.GetFailureDefinitionId();
                // The object initializer runs after the constructor, so the collector's name
                // overrides the struct's "Family" default.
                this.AddWarning(new RevitWarning(failureMessage.GetDescriptionText(), failureDefinitionId.Guid)
                {
                    ElementName = ProcessedElementName
                });

                // The warning is deleted only after it has been recorded, so it leaves this
                // failure set but stays available through GetAllWarnings.
                failuresAccessor.DeleteWarning(failureMessage);
            }
        }
    }
}
