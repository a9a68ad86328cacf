/*
 * Adapts a resizable container to the indirect iterator interface. The factory stores a delegate,
 * and each create call fetches the current container through it and wraps it in a new iterator.
 */
using System;

namespace Blunt
{
	// Iterator for Randomonium Containers.
	public class CRCIteratorBase<X> : Blunt.IndirectIterator.IBase
	{
		// Actual iterator that uses the index-based containers.
		public class Iterator : Blunt.IndirectIterator.Iterator
		{
			private CResizableContainer<X> container;
			private long count;

			public Iterator( CResizableContainer<X> c )
			{
				container = c;
				// Starts before the first element, so advance must run once before get.
				count = -1;
			}

			public T get<T>()
			{
				return (T)Convert.ChangeType( container[count], typeof(T) );
			}

			public object getObj()
			{
				return container[count];
			}

			public bool advance()
			{
				return ++count < size;
			}

			public long size
			{
				get
				{
					// A null container reports size zero, so the first advance returns false.
					return container == null ? 0 : container.size();
				}
			}
		};

		// Below are members of IndirectIterator.Base for instantiation.
		private Func<CResizableContainer<X>> getBuf;

		public CRCIteratorBase( Func<CResizableContainer<X>> buffer )
		{
			getBuf = buffer;
		}

		public IndirectIterator.Iterator create()
		{
			return new CRCIteratorBase<X>.Iterator( getBuf() );
		}
	}
}
