using System;
using System.Collections;
using System.Collections.Generic;

namespace DORLERO.FlightSimulator.Common
{
    /// <summary>
    /// Implements a stack with a size limit, each time an object is Pushed
    /// if the stack size exceeds this limit it will forget the OLDEST object 
    /// at the bottom of the stack.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class LimitedStack<T> : IEnumerable<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// Push compares Count with this limit by equality and evicts the oldest item before adding
        /// the new one.
        /// </summary>
        private int limit;
        /// <summary>
        /// The first node is the top (newest item) and the last node is the oldest, so enumeration
        /// runs from newest to oldest.
        /// </summary>
        private LinkedList<T> linkedList;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="capacity"></param>
        public LimitedStack(int capacity)
        {
            limit = capacity;
            linkedList = new LinkedList<T>();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public int Count
        {
            get { return linkedList.Count; }
        }

        /// <summary>
        /// 
        /// </summary>
        public void Clear() => linkedList.Clear();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(T item) => linkedList.Contains(item);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public T Peek()
        {
            // Peek and Pop throw on an empty stack rather than returning a default value.
            if (linkedList.Count == 0)
                throw new InvalidOperationException("The LimitedStack is Empty");

            return linkedList.First.Value;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public T Pop()
        {
            if (linkedList.Count == 0)
                throw new InvalidOperationException("The LimitedStack is Empty");

            var i = linkedList.First.Value;

            linkedList.RemoveFirst();

            return i;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="item"></param>
        public void Push(T item)
        {
            // Removing the tail drops the oldest item. With capacity 3 holding C, B, A, pushing D
            // leaves D, C, B.
            if (linkedList.Count == limit)
                linkedList.RemoveLast();

            linkedList.AddFirst(item);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator() => linkedList.GetEnumerator();

        /// <summary>
        /// Uses the same newest-first order as the generic enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => linkedList.GetEnumerator();
    }
}
