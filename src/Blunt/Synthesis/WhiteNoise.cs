namespace Blunt.Synthesis
{
	/// <summary>
	/// The state of four parallel linear congruential noise generators (one per SIMD lane). The
	/// seeds differ, so the lanes are not correlated.
	/// </summary>
	public class WhiteNoise
	{
		public uint[] seed = new uint[] { 0x2545F491u, 0x9E3779B9u, 0x6C078965u, 0x1B873593u };
	}
}
