// Stand-in for Prism: the AddRange extension on collections (ObservableCollection and the like) that view models of
// 13 parts call with only System.Collections.ObjectModel imported, e.g. PositionAnalyzer's PositionsFilterViewModel.cs.
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items at the end, in order (an ObservableCollection raises one change per item).</summary>
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
            return collection;
        }
    }
}
