/*
 * Gives Traversal a depth-first order by keeping pending nodes on a stack.
 */
using System;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Import.Utils
{
    public class TraversalInDepth<T> : Traversal<T>
    {
        private readonly Stack<T> _stack = new Stack<T>();

        public TraversalInDepth(Func<T, IEnumerable<T>> getChildNodesFunc)
            :base(getChildNodesFunc)
        {
        }

        protected override void PutNode(T element)
        {
            _stack.Push(element);
        }

        /// <summary>
        /// Last in, first out: for root A with children B then C, the order is A, then C and its
        /// subtree, then B, because C is pushed last.
        /// </summary>
        protected override T GetNextNode()
        {
            return _stack.Pop();
        }

        protected override int Count
        {
            get
            {
                return _stack.Count;
            }
        }
    }
}
