/*
 * Walks a tree from a root and applies an action to each node, with the visiting order set by the
 * subclass's container of pending nodes. ForEachNode puts the root in, then repeatedly takes a
 * node, runs the action on it and puts its children in, until the container is empty.
 */
using System;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Import.Utils
{
	public abstract class Traversal<T>
	{
		protected readonly Func<T, IEnumerable<T>> _getChildNodesFunc;

		protected Traversal(Func<T, IEnumerable<T>> getChildNodesFunc)
		{
            _getChildNodesFunc = getChildNodesFunc;
		}

		/// <summary>
		/// Keeps no visited set, so a node reachable along two paths is visited twice. Children are
		/// fetched only after the action has run on their parent.
		/// </summary>
		public virtual void ForEachNode(T root, Action<T> action)
		{
			PutNode(root);
			while (Count > 0)
			{
				T element = GetNextNode();
				action(element);
				foreach (T childNode in _getChildNodesFunc(element))
				{
					PutNode(childNode);
				}
			}
		}

        public static void InDepth(T root, Func<T, IEnumerable<T>> getChildNodesFunc, Action<T> action)
        {
            var traversal = new TraversalInDepth<T>(getChildNodesFunc);
            traversal.ForEachNode(root, action);
        }

		protected abstract void PutNode(T element);
		protected abstract T GetNextNode();

		protected abstract int Count { get; }
	}
}
