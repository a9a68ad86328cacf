using System;

namespace Blunt.Synthesis.Filters
{
	/// <summary>
	/// Coefficients and state of a state-variable filter: f is the prewarped cutoff tan(π·fc/fs),
	/// r = f + 1/Q and g = 1 / (1 + f·r), as FilterEffect and FMSynth compute with them.
	/// </summary>
	public struct SVFBiquad
	{
		public float z1, z2;
		public float f, g, r;
		public float Q;
		public float normalizedFrequency;

		public void design (float cutoffHz, float Q)
		{
			this.Q = Q;
			normalizedFrequency = cutoffHz / EnvironmentTuning.sampleRate;
			f = (float)Math.Tan (Math.PI * normalizedFrequency);
			r = f + 1.0f / Q;
			g = 1.0f / (1.0f + f * r);
		}
	}
}
