using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Providers
{
    /// <summary>
    /// An observable list of search results.
    /// </summary>
    public class SearchList<T> : ObservableCollection<T>
    {
        /// <summary>
        /// The index of the first item that matches, else -1.
        /// </summary>
        public int FindIndex(Predicate<T> match)
        {
            return ((List<T>)Items).FindIndex(match);
        }

        /// <summary>
        /// Sorts the list in place and raises one Reset.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            ((List<T>)Items).Sort(comparer);
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
