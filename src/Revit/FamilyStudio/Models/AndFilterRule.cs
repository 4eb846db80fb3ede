/*
 * Filters a sequence down to the items that satisfy every predicate in Criteria, and returns them
 * as a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.Models
{
    internal class AndFilterRule<T> : IFilterRule<T>
    {
        public List<Predicate<T>> Criteria { get; set; }

        public List<T> ApplyRule(IEnumerable<T> predicatedTarget)
        {
            return predicatedTarget.Where((target) =>
            {
                bool validity = true;
                foreach (var item in Criteria)
                {
                    // &= runs every predicate on every item with no early exit, so an empty
                    // Criteria lets all items through.
                    validity &= item(target);
                }
                return validity;
            }).ToList();
        }
    }
}
