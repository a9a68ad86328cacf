namespace Blunt.Filters
{
	/// <summary>
	/// A point (x, y) rotated each sample by the angle whose cosine and sine are stored.
	/// </summary>
	public class ComplexResonator
	{
		public float cosine, sine;
		public float x, y;
	}

	/// <summary>
	/// A sine from the recurrence y[n] = coeff·y[n-1] - y[n-2], with d1 and d2 the two last values.
	/// </summary>
	public class SimpleOscillator
	{
		public float coeff;
		public float d1, d2;
		public float omega;
	}
}
