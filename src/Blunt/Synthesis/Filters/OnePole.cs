using System;

namespace Blunt.Synthesis.Filters
{
	/// <summary>
	/// One-pole filter: y = x·a0 + z1·b1.
	/// </summary>
	public class OnePole
	{
		public float z1;
		public float a0 = 1.0f;
		public float b1;

		public void designLP (float cutoffHz)
		{
			b1 = (float)Math.Exp (-2.0 * Math.PI * cutoffHz / EnvironmentTuning.sampleRate);
			a0 = 1.0f - b1;
		}
	}
}
