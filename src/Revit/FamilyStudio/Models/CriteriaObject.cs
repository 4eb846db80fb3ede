/*
 * Pairs a criteria value with a decision function, so that a target can be tested against that
 * value through MeetsCriteria.
 */
using System;

namespace Alreto.Revit.FamilyStudio.Models
{
    internal class CriteriaObject<TTarget, TCriteria>
    {
        public LogicalOperator LogicalOperator { get; set; }

        public Func<TTarget, TCriteria, bool> MeetsCriteriaDecisionFunction { get; set; }
        public TCriteria Criteria { get; set; }

        public bool MeetsCriteria(TTarget targetInQuestion)
        {
            // MeetsCriteriaDecisionFunction must be set before this is called.
            return MeetsCriteriaDecisionFunction(targetInQuestion, Criteria);
        }
    }
}
