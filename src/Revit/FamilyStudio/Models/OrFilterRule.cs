/*
 * Filters a sequence down to the items that satisfy at least one predicate in Criteria, and
 * returns them as a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.Models
{
    internal class OrFilterRule<T> : IFilterRule<T>
    {
        public List<Predicate<T>> Criteria { get; set; }

        public List<T> ApplyRule(IEnumerable<T> predicatedTarget)
        {
            return predicatedTarget.Where((target) =>
            {
                bool validity = false;
                foreach (var item in Criteria)
                {
                    // || short-circuits, so predicates after the first match are skipped, and an
                    // empty Criteria rejects every item.
                    validity = validity || item(target);
                }
                return validity;
            }).ToList();
        }
    }
}
