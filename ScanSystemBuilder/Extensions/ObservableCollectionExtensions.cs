/*
 * Adds items one at a time through Add, so the collection raises one change notification per item
 * rather than a single batch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ScanSystemBuilder.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }
    }
}
