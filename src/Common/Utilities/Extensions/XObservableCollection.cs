using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Alreto.Common.Utilities.Extensions
{
    internal static class XObservableCollection
    {
        /// <summary>
        /// Removes the matching items one by one, so a change notification is raised for each.
        /// </summary>
        /// <returns>The number of items removed</returns>
        public static int RemoveAll<T>(this ObservableCollection<T> collection, Predicate<T> match)
        {
            var itemsToRemove = collection.Where(item => match(item)).ToList();
            foreach (var item in itemsToRemove)
            {
                collection.Remove(item);
            }

            return itemsToRemove.Count;
        }
    }
}
