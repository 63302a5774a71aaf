/*
 * A fixed-capacity last-in, first-out stack of view models kept in a linked list; pushing onto a
 * full stack fails instead of dropping the oldest entry.
 */
using GarreNex.ViewModels;

using System.Collections.Generic;
using System.Linq;

namespace GarreNex.Store
{
    public class HistoryStackStore<T> where T : BaseViewModel
    {
        #region public
        /// <summary>
        /// Returns a new list, oldest first, so changing it leaves the stack untouched.
        /// </summary>
        public List<T> Items => items.ToList();
        public int Capacity { get; }
        public HistoryStackStore(int Capacity)
        {
            this.Capacity = Capacity;
        }

        /// <summary>
        /// With Capacity 3 and three items held, a fourth push returns false and nothing changes.
        /// </summary>
        public bool TryPush(T item)
        {
            if (items.Count == Capacity)
            {
                return false;
            }

            items.AddLast(new LinkedListNode<T>(item));
            return true;
        }

        public bool TryPop(out T value)
        {
            value = null;

            if (items.Count == 0)
            {
                return false;
            }
            var node = items.Last;
            items.RemoveLast();
            if (node is null)
            {
                return false;
            }
            value = node.Value;
            return true;
        }
        #endregion

        #region private
        private readonly LinkedList<T> items = new LinkedList<T>();
        #endregion
    }
}
