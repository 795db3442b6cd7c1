using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MideNia.MethodDefinition.ViewModels
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, so each raises its own CollectionChanged.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
