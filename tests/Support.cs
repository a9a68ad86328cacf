using System;
using System.Collections.Generic;
using System.Reflection;
using Blunt.Sound;
using UnityEngine;
using UnityStandIn;
using Xunit;

// The game keeps its state in statics (GameState, GlobalData, Time): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the host's scene afresh and listens to what the game plays.
/// </summary>
static class Support
{
	public const float Rate = 44100;

	/// <summary>
	/// A fresh GlobalData (its singleton outlives scenes, as statics do in Unity), then the scene.
	/// </summary>
	public static Scene load()
	{
		typeof(GlobalData).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		return Scene.load();
	}

	/// <summary>
	/// Loads the scene and runs until the game has loaded (two frames and an audio block).
	/// </summary>
	public static Scene loaded()
	{
		Scene s = load();
		Engine.RunFor(0.1f);
		return s;
	}

	public static T field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	/// <summary>
	/// A picture of one colour, or of horizontal stripes of the colour on black every stripeRows rows.
	/// </summary>
	public static void showColour(byte r, byte g, byte b, int stripeRows = 0, int width = 16, int height = 32)
	{
		Color32[] pixels = new Color32[width * height];
		for (int i = 0; i < pixels.Length; i++)
		{
			bool dark = stripeRows > 0 && (i / width / stripeRows) % 2 == 1;
			pixels[i] = dark ? new Color32(0, 0, 0, 255) : new Color32(r, g, b, 255);
		}
		Engine.ShowCameraFrame(pixels, width, height);
	}

	/// <summary>
	/// Power of one frequency in the left channel of interleaved stereo samples.
	/// </summary>
	public static double power(IList<float> stereo, double hz)
	{
		double re = 0, im = 0;
		int n = stereo.Count / 2;
		for (int i = 0; i < n; i++)
		{
			double w = 2 * Math.PI * hz * i / Rate;
			re += stereo[2 * i] * Math.Cos(w);
			im += stereo[2 * i] * Math.Sin(w);
		}
		return (re * re + im * im) / ((double)n * n);
	}

	public static double rms(IList<float> samples, int from = 0, int count = -1)
	{
		if (count < 0) count = samples.Count - from;
		double sum = 0;
		for (int i = from; i < from + count; i++) sum += samples[i] * samples[i];
		return Math.Sqrt(sum / Math.Max(1, count));
	}

	/// <summary>
	/// The strongest of the given frequencies.
	/// </summary>
	public static double strongest(IList<float> stereo, params double[] candidates)
	{
		double best = candidates[0], bestPower = -1;
		foreach (double hz in candidates)
		{
			double p = power(stereo, hz);
			if (p > bestPower) { best = hz; bestPower = p; }
		}
		return best;
	}
}

/// <summary>
/// Keeps a copy of every block a mixer channel hands its listeners.
/// </summary>
class Recorder : SoundStage
{
	public readonly List<float> samples = new List<float>();

	public static Recorder on(Mixer mixer, string channel)
	{
		Recorder r = new Recorder();
		mixer.getChannel(channel);
		mixer.addListenerForChannel(channel, r);
		return r;
	}

	public void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty)
	{
		for (int i = 0; i < nSampleFrames * channels; i++) samples.Add(data[i]);
	}

	public List<float> since(int sampleIndex)
	{
		return samples.GetRange(sampleIndex, samples.Count - sampleIndex);
	}
}
