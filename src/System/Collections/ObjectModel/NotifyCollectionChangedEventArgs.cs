/*
 * Declares a class named NotifyCollectionChangedEventArgs in System.Collections.ObjectModel, with
 * constructor overloads for an action alone, one item, a list of items, or a new/old pair, each
 * with or without an index. The constructors store none of their arguments, and the class has no
 * properties, so a handler can read nothing beyond the EventArgs base.
 */
using System.Collections.Specialized;
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public class NotifyCollectionChangedEventArgs : EventArgs
    {
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action) {}

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem) {}

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem, int index) {}

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems) {}

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems, int startingIndex) {}

        /// <summary>
        /// The new item comes before the old item; swapping the arguments when calling the
        /// constructor still compiles, because both are object.
        /// </summary>
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem) {}

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem, int index) {}

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList newItems, IList oldItems) {}
    }
}
