/*
 * Keeps a FIFO queue that also remembers the last value pushed; push records it before enqueueing,
 * and clear resets it to the default.
 */
using System.Collections.Generic;

namespace Blunt
{
	// Queue which also keeps track of its newest element.
	public class CFrontQueue<T> : Queue<T>
	{
		private T newestElement = default(T);

		public CFrontQueue()
		{
		}

		public T newest()
		{
			return newestElement;
		}

		public void push( T element )
		{
			newestElement = element;
			this.Enqueue( element );
		}

		public T pop()
		{
			return this.Dequeue();
		}

		public void clear()
		{
			newestElement = default(T);
			this.Clear();
		}
	}
}
