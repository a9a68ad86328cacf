/*
 * Implements a FIFO on a list. Push appends and records the newest element, while front and pop
 * read index zero. Remove and pop keep that cached newest element in step with the list, resetting
 * it to null once the list empties.
 */
using System.Collections.Generic;

namespace Blunt
{
	//A FIFO container.
	public class CQueue<T> : List<T>
		where T : class
	{
		private T	newestElement;

		public CQueue()
		{
		}

		public T back()
		{
			return newestElement;
		}

		public T front()
		{
			return this.Count > 0 ? this[0] : null;
		}

		//add element to the back
		public void	push(T element)
		{
			newestElement = element;
			Add( element );
		}

		//removes the given element
		public void	remove(T element)
		{
			if ( this.Count > 0 )
			{
				if ( element == newestElement )
				{
					this.Remove( element );

					if ( this.Count > 1 )
					{
						// After removal, the last list element is the most recently pushed one
						// still present, so it becomes the back.
						newestElement = this[this.Count - 1];
					}
					else if ( this.Count == 1 )
					{
						newestElement = this[0];
					}
					else
					{
						newestElement = null;
					}
				}
				else
				{
					this.Remove( element );
				}
			}
		}

		//remove and return the element in the front
		public T pop()
		{
			if ( this.Count > 0 )
			{
				T ret = this.front();
				this.RemoveAt(0);
				if ( this.Count == 0 )
				{
					newestElement = null;
				}

				return ret;
			}
			else
			{
				return null;
			}
		}

		public void clear()
		{
			newestElement = null;
			base.Clear();
		}
	}
}
