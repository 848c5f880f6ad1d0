using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CalroVik.Utils
{
    static class CollectionExtension
    {
        /// <summary>
        /// Adds the items one by one, in order, so an observable collection reports each of them.
        /// </summary>
        public static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
