using UnityEngine;
using Blunt.Synthesis;

/// <summary>
/// Schroeder reverb: per channel, four parallel feedback combs summed, then two allpasses in
/// series. The output is dry·(1 - mix) + wet·mix, so mix 0 leaves the block as it was.
/// </summary>
public class Schroeder : MonoBehaviour
{
	public float mix;

	static readonly float[] combTimesInMs = { 29.7f, 37.1f, 41.1f, 43.7f };
	static readonly float[] allpassTimesInMs = { 5.0f, 1.7f };
	const float combFeedback = 0.84f;
	const float allpassGain = 0.7f;

	/// <summary>
	/// Delay lines of one channel: the combs first, then the allpasses.
	/// </summary>
	class DelayLine
	{
		public float[] buffer;
		public int position;

		public DelayLine (float timeInMs)
		{
			buffer = new float[(int)(timeInMs * 0.001f * EnvironmentTuning.sampleRate)];
		}
	}

	DelayLine[][] lines;

	float reverberate (DelayLine[] channel, float x)
	{
		float wet = 0;
		for (int i = 0; i < combTimesInMs.Length; i++)
		{
			DelayLine c = channel [i];
			float delayed = c.buffer [c.position];
			c.buffer [c.position] = x + delayed * combFeedback;
			c.position = (c.position + 1) % c.buffer.Length;
			wet += delayed;
		}
		wet *= 1.0f / combTimesInMs.Length;

		for (int i = combTimesInMs.Length; i < channel.Length; i++)
		{
			DelayLine a = channel [i];
			float delayed = a.buffer [a.position];
			float input = wet + delayed * allpassGain;
			a.buffer [a.position] = input;
			a.position = (a.position + 1) % a.buffer.Length;
			wet = delayed - input * allpassGain;
		}
		return wet;
	}

	public void OnAudioFilterRead (float[] data, int nChannels)
	{
		if (lines == null || lines.Length != nChannels)
		{
			lines = new DelayLine[nChannels][];
			for (int q = 0; q < nChannels; q++)
			{
				lines [q] = new DelayLine[combTimesInMs.Length + allpassTimesInMs.Length];
				for (int i = 0; i < combTimesInMs.Length; i++)
					lines [q] [i] = new DelayLine (combTimesInMs [i]);
				for (int i = 0; i < allpassTimesInMs.Length; i++)
					lines [q] [combTimesInMs.Length + i] = new DelayLine (allpassTimesInMs [i]);
			}
		}

		float wetMix = Mathf.Clamp01 (mix);
		for (int i = 0; i < data.Length; i++)
		{
			float dry = data [i];
			float wet = reverberate (lines [i % nChannels], dry);
			data [i] = dry * (1 - wetMix) + wet * wetMix;
		}
	}
}
