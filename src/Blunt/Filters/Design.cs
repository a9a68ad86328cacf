/*
 * Builds oscillator state from a frequency by turning it into a per-sample rotation angle w =
 * 2π·frequency/sampleRate; at a 44100 Hz rate, 441 Hz gives w = 0.02π.
 */
using UnityEngine;
using Blunt.Synthesis;

namespace Blunt.Filters
{
	public class Design
	{
		public Design ()
		{}

		public static ComplexResonator designResonator (float rotationSpeed, float initialPhase)
		{
			ComplexResonator c = new ComplexResonator ();

			// The step is kept as its cosine and sine, and the start point (x, y) lies on the unit
			// circle at initialPhase.
			c.cosine = (float)System.Math.Cos (rotationSpeed);
			c.sine = (float)System.Math.Sin (rotationSpeed);
			c.x = (float)System.Math.Cos (initialPhase);
			c.y = (float)System.Math.Sin (initialPhase);

			return c;
		}

		public static ComplexResonator designResonator (float frequency)
		{
			return designResonator ((float)(2 * System.Math.PI * frequency / EnvironmentTuning.sampleRate), 0.0f);
		}

		public static SimpleOscillator designOscillator (float frequency)
		{
			SimpleOscillator r = new SimpleOscillator ();
			double w = (2 * System.Math.PI) * frequency / EnvironmentTuning.sampleRate;

			r.coeff = 2 * (float)System.Math.Cos (w);
			// cos(-w - π/2) equals sin(-w), and d2 likewise equals sin(-2w). These are the values
			// a zero-phase sine had one and two samples before the start.
			r.d1 = (float)System.Math.Cos (-w - System.Math.PI * 0.5);
			r.d2 = (float)System.Math.Cos (-2 * w - System.Math.PI * 0.5);

			r.omega = (float)w;

			return r;
		}
	}
}
