namespace Blunt
{
	// Provides an iterator which can step through a chosen subset of the elements contained in another container.
	public class IndirectIterator
	{
		// Interface for all classes which can instantiate a iterator for index-based indirectly reachable containers.
		public interface IBase
		{
			Iterator create(); // Creates an iterator with the capability of accessing the type inherited from the container base.
		}

		// Interface for iterators which provide access to a subset of the elements contained in another container.
		public interface Iterator
		{
			long size { get; } // Gets the amount of elements this iterator can reach.

			T get<T>(); // Gets the element the iterator is currently at.
			object getObj(); // Gets the element the iterator is currently at, just a plain old object reference to what you need to cast.

			bool advance(); // Advances the iterator by one, returns whether the end is reached or not.
		}
	}
}
