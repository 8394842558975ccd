/*
 * Observable collection carrying a Key. The constructor fills the inner Items list directly, so no
 * change events fire during construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace jalvivo.Models
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
