using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityStandIn;

/// <summary>
/// The start: loads the scene, runs it for the given seconds of game time on an input script,
/// writes the sound to a WAV file and prints what the screen shows at the end.
/// Script lines: "SECONDS camera FILE.ppm", "SECONDS down KEY", "SECONDS up KEY",
/// "SECONDS axis NAME VALUE".
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length != 3)
		{
			Console.Error.WriteLine("usage: host SCRIPT OUT.wav SECONDS");
			return 2;
		}
		string scriptDir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
		List<string[]> events = new List<string[]>();
		foreach (string line in File.ReadAllLines(args[0]))
		{
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length >= 3 && !words[0].StartsWith("#"))
				events.Add(words);
		}
		events.Sort((a, b) => seconds(a[0]).CompareTo(seconds(b[0])));

		Scene.load();
		List<float> sound = new List<float>();
		Engine.onAudioBlock = block => sound.AddRange(block);

		int frames = (int)Math.Round(seconds(args[2]) * 60);
		int next = 0;
		for (int f = 0; f < frames; f++)
		{
			for (; next < events.Count && seconds(events[next][0]) <= f / 60.0f; next++)
				apply(events[next], scriptDir);
			Engine.Frame();
		}

		writeWav(args[1], sound);
		Console.WriteLine("== Screen ==");
		foreach (var label in Engine.labels)
			Console.WriteLine("label " + label.Key.x + "," + label.Key.y + ": " + label.Value);
		foreach (GameObject o in Engine.objects)
		{
			LineRenderer line = o.GetComponent<LineRenderer>();
			if (line != null)
				Console.WriteLine("line " + o.name + ": " + string.Join(" ", line.positions));
			if (o.GetComponent<Renderer>() != null)
				Console.WriteLine("rotation " + o.name + ": " + o.transform.eulerAngles);
		}
		return 0;
	}

	static float seconds(string word)
	{
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	static void apply(string[] e, string scriptDir)
	{
		switch (e[1])
		{
			case "camera":
				Engine.ShowCameraFrame(Path.Combine(scriptDir, e[2]));
				break;
			case "down":
				Engine.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), e[2]));
				break;
			case "up":
				Engine.KeyUp((KeyCode)Enum.Parse(typeof(KeyCode), e[2]));
				break;
			case "axis":
				Engine.SetAxis(e[2], seconds(e[3]));
				break;
			default:
				throw new ArgumentException("Unknown input: " + string.Join(" ", e));
		}
	}

	/// <summary>
	/// 16-bit stereo PCM at 44100 Hz.
	/// </summary>
	static void writeWav(string path, List<float> sound)
	{
		using (BinaryWriter w = new BinaryWriter(File.Create(path)))
		{
			int bytes = sound.Count * 2;
			w.Write("RIFF".ToCharArray());
			w.Write(36 + bytes);
			w.Write("WAVEfmt ".ToCharArray());
			w.Write(16);
			w.Write((short)1);
			w.Write((short)2);
			w.Write(44100);
			w.Write(44100 * 4);
			w.Write((short)4);
			w.Write((short)16);
			w.Write("data".ToCharArray());
			w.Write(bytes);
			foreach (float s in sound)
				w.Write((short)(Math.Max(-1f, Math.Min(1f, s)) * 32767));
		}
	}
}
