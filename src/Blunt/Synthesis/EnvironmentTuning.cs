using System;
using UnityEngine;

namespace Blunt.Synthesis
{
	/// <summary>
	/// The sample rate, the tempo and the values derived from them, shared by every synthesizer.
	/// Tempo is 2 beats a second, 4 beats a bar and 16 divisions a beat (the layout PlayHead
	/// assumes). Notes are numbered as in MIDI: C4 is 60 and A4 (440 Hz) is 69.
	/// </summary>
	public static class EnvironmentTuning
	{
		public enum Pitch
		{
			C, CSharp, D, DSharp, E, F, FSharp, G, GSharp, A, ASharp, B
		}

		public const int A4 = 69;

		public static float sampleRate = 44100;
		public static float deltaT;
		public static float hzToRads;
		public static float baseBPS = 2;
		public static float samplesPerBeat;
		public static float bpmFreq;
		public static float reciprocalDivsPerBeat = 1f / 16;
		public static float reciprocalBeatsPerBar = 1f / 4;
		public static float reciprocalDivsPerBar = 1f / 64;
		public static float denormalFlush = MathExt.dbToFraction (-96.0f);

		/// <summary>
		/// One period of a sine in 512 steps, with two extra entries so that interpolation can
		/// read position + 1.
		/// </summary>
		public static float[] sineLut512 = new float[514];

		static EnvironmentTuning ()
		{
			for (int i = 0; i < sineLut512.Length; i++)
				sineLut512 [i] = (float)Math.Sin (2 * Math.PI * i / 512);
			computeFields ();
		}

		/// <summary>
		/// Reads the engine's output rate and recomputes the values that depend on it.
		/// </summary>
		public static void updateFields ()
		{
			sampleRate = AudioSettings.outputSampleRate;
			computeFields ();
		}

		static void computeFields ()
		{
			deltaT = 1f / sampleRate;
			hzToRads = (float)(2 * Math.PI / sampleRate);
			samplesPerBeat = sampleRate / baseBPS;
			bpmFreq = baseBPS * hzToRads;
		}

		public static int noteFromComposite (Pitch p, int octave)
		{
			return (octave + 1) * 12 + (int)p;
		}

		internal static float pitchFromNote (float note)
		{
			return (float)(440.0 * Math.Pow (2, (note - A4) / 12.0));
		}

		public static float pitchFromComposite (Pitch p, int octave)
		{
			return pitchFromNote (noteFromComposite (p, octave));
		}

		public static float radiansFromComposite (Pitch p, int octave, float cents)
		{
			return pitchFromNote (noteFromComposite (p, octave) + cents / 100f) * hzToRads;
		}
	}
}
