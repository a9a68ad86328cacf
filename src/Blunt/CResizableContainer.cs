using System;

namespace Blunt
{
	// Class which provides a quasi resizable array that only constructs a new array if the desired size of the capacity is larger than previously.
	public class CResizableContainer<T>
	{
		private T[] data;
		private long lastSize;

		public CResizableContainer()
		{
		}

		public T[] getData()
		{
			return data;
		}

		public long size()
		{
			return lastSize;
		}

		public long maxSize()
		{
			// Before the first allocation this returns the logical size.
			return data != null ? data.LongLength : lastSize;
		}

		public void clearRange( int index, int elements )
		{
			Array.Clear( data, index, elements );
		}

		/// <summary>
		/// Bounds are checked against the array, not against size().
		/// </summary>
		public T this[long index]
		{
			get
			{
				return data[index];
			}
			set
			{
				data[index] = value;
			}
		}

		/// <summary>
		/// Any change in length makes a new array, and the old contents are lost.
		/// </summary>
		public void resize( long size )
		{
			if ( ( data == null ) || ( data.Length != size ) )
			{
				data = new T[size];
			}

			lastSize = size;
		}

		/// <summary>
		/// Makes a new array only when it has to grow; a size of zero or less keeps the array and
		/// only sets the logical size.
		/// </summary>
		public void ensureSize( long size )
		{
			if ( ( size > 0 ) && ( ( data == null ) || ( size > data.Length ) ) )
			{
				data = new T[size];
			}

			lastSize = size;
		}
	}
}
