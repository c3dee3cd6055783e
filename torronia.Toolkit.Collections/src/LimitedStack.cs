using System;
using System.Collections;
using System.Collections.Generic;

namespace torronia.Toolkit.Collections {
    /// <summary>
    /// Represents a stack like structure that is capped at a predefined
    /// length.
    /// </summary>
    /// <typeparam name="T">
    /// Type of items to contain.
    /// </typeparam>
    public class LimitedStack<T> : IEnumerable<T>, ICollection
    {
        /// <summary>
        /// The head of the list is the top of the stack and the tail holds the oldest item, so
        /// pushes and pops work at the front and overflow is trimmed from the back.
        /// </summary>
        private LinkedList<T> _list;
        private int _capacity;

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedStack{T}"/> that has the specified
        /// maximum capacity
        /// </summary>
        /// <param name="capacity">
        /// The maximum number of items to hold before old items start dropping off
        /// </param>
        public LimitedStack(int capacity)
        {
            _list = new LinkedList<T>();
            // The capacity is stored as given with no check. With zero or a negative value every
            // push is removed again at once, so the stack always stays empty.
            _capacity = capacity;
        }

        /// <summary>
        /// Gets the limit of items this LimitedStack can hold
        /// </summary>
        public int Capacity { get { return _capacity; } }

        /// <summary>
        /// Gets the number of items in this LimitedStack
        /// </summary>
        public int Count { get { return _list.Count; } }

        /// <summary>
        /// Removes all items from this LimitedStack
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        /// <summary>
        /// Determines whether or not a specified item is in this LimitedStack
        /// </summary>
        /// <param name="item">
        /// The item to search for
        /// </param>
        public bool Contains(T item)
        {
            return _list.Contains(item);
        }

        /// <summary>
        /// Copies the items of this LimitedStack into the specified array starting
        /// at the specified index
        /// </summary>
        /// <param name="array">
        /// The array to populate
        /// </param>
        /// <param name="index">
        /// The starting position within the array to begin copying items
        /// </param>
        public void CopyTo(T[] array, int index)
        {
            _list.CopyTo(array, index);
        }

        /// <summary>
        /// Returns an enumerator that iterates through this LimitedStack
        /// </summary>
        /// <returns>
        /// An enumerator that iterates through this LimitedStack
        /// </returns>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Enumeration runs from head to tail, so items come out newest first, in the order Pop
            // would return them.
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Returns the item from the top of the LimitedStack without removing it
        /// </summary>
        /// <returns>
        /// The item at the top of the LimitedStack
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// The LimitedStack is empty
        /// </exception>
        public T Peek()
        {
            // Checked before reading First, because First is null on an empty list and reading its
            // Value would throw a less helpful NullReferenceException.
            if (_list.Count == 0)
            {
                throw new InvalidOperationException();
            }
            else
            {
                return _list.First.Value;
            }
        }

        /// <summary>
        /// Returns and removes the item from the top of the LimitedStack
        /// </summary>
        /// <returns>
        /// The item at the top of the LimitedStack
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// The LimitedStack is empty
        /// </exception>
        public T Pop()
        {
            if (_list.Count == 0)
            {
                throw new InvalidOperationException();
            }
            else
            {
                // The value is read before RemoveFirst, since the node is unlinked by that call
                // and First then points at the next item.
                T val = _list.First.Value;
                _list.RemoveFirst();
                return val;
            }
        }

        /// <summary>
        /// Pushes an item to the top of the LimitedStack
        /// </summary>
        /// <param name="item">
        /// The item to place on top of the LimitedStack
        /// </param>
        public void Push(T item)
        {
            // The new item is added before the size check, so the list briefly holds capacity plus
            // one items. With capacity 3 and stack [c, b, a], pushing d gives [d, c, b, a] and
            // then a is dropped.
            _list.AddFirst(item);

            if (_list.Count > _capacity)
            {
                // Only one item is removed per push, because each push adds exactly one, so the
                // count can never exceed capacity by more than one.
                _list.RemoveLast();
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through this LimitedStack
        /// </summary>
        /// <returns>
        /// An enumerator that iterates through this LimitedStack
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return false;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return ((ICollection)_list).SyncRoot;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            // The array is cast to T[], so any other array type throws InvalidCastException here
            // rather than being filled item by item.
            _list.CopyTo((T[])array, index);
        }
    }
}
