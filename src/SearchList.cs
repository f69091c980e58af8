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
            lock (this)
            {
                ((List<T>)Items).Sort(comparer);
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Enumerates a copy taken under the list's own lock, so a foreach may run while a worker
        /// thread changes the list.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            lock (this)
            {
                return new List<T>(Items).GetEnumerator();
            }
        }

        /// <summary>
        /// Adds under the list's own lock.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            lock (this)
            {
                base.InsertItem(index, item);
            }
        }

        /// <summary>
        /// Removes under the list's own lock.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            lock (this)
            {
                base.RemoveItem(index);
            }
        }

        /// <summary>
        /// Clears under the list's own lock.
        /// </summary>
        protected override void ClearItems()
        {
            lock (this)
            {
                base.ClearItems();
            }
        }
    }
}
