using Blunt;
using Blunt.Synthesis;

/// const! All of the arrays that are passed to the constructors of TimeSequence are NOT COPIED!
namespace Blunt.Probability.Music
{
	public class TimeSequence
	{
		public double[] sequence;
		public PlayHead.TimeOffset quantization;
		public double length;
		public float chance;
		public float preferability;
		public TimeSequence preferredNext;

		/// <summary>
		/// Length is the sum of the steps, raised to minLengthInBeats; steps 1, 0.5, 0.5 with a
		/// minimum of 4 give 4.
		/// </summary>
		public TimeSequence(double[] s, PlayHead.TimeOffset q, float chanceToPlay, double minLengthInBeats=0, TimeSequence next=null, float nextPref=0f)
		{
			double l = 0.0;
			foreach (var t in s) l += t;

			length = System.Math.Max(l, minLengthInBeats);
			sequence = s;
			quantization = q;
			chance = chanceToPlay;
			preferredNext = next;
			preferability = nextPref;
		}
	}
}
