using System;

namespace Blunt.Synthesis.Filters
{
	/// <summary>
	/// A linear ramp from startingValue to goal: after n samples the progress is min(n·omega, 1).
	/// </summary>
	public class SmoothStep
	{
		public float goal;
		public float startingValue;
		public float currentValue;
		public float omega;
		public int deltaSamples;

		/// <summary>
		/// At the value at once: the ramp starts one full step in.
		/// </summary>
		public static SmoothStep constant (float value)
		{
			SmoothStep s = new SmoothStep ();
			s.goal = s.startingValue = s.currentValue = value;
			s.omega = 1.0f;
			s.deltaSamples = 1;
			return s;
		}

		/// <summary>
		/// Ramps from the current value to the goal over the given time.
		/// </summary>
		public static SmoothStep design (float goal, float timeInMs)
		{
			SmoothStep s = new SmoothStep ();
			s.goal = goal;
			s.omega = 1.0f / Math.Max (1.0f, timeInMs * 0.001f * EnvironmentTuning.sampleRate);
			s.deltaSamples = 0;
			return s;
		}
	}
}
