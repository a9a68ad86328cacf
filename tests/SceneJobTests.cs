using System;
using System.Collections.Generic;
using System.Linq;
using Blunt.Sound.GenerativeMusic;
using Blunt.Synthesis;
using PiecePrefabs;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// The jobs as the host's scene runs them.
/// </summary>
public class SceneJobTests
{
	[Fact]
	public void LoadSequenceRunsInitializersThenAudioThenGame()
	{
		Scene s = Support.load();
		List<string> events = new List<string>();
		s.gameState.onLoad += () => events.Add("load");
		s.gameState.onAudioLoad += () => events.Add("audio load");
		s.gameState.onAudioIsLoaded += () => events.Add("audio loaded");
		s.gameState.onGameIsLoaded += () => events.Add("game loaded");
		s.gameState.onUpdate += () => events.Add("update");

		// The first frame runs load, audio load and audio loaded; the next two frames add game
		// loaded and two updates.
		Engine.Frame();
		Assert.Equal(new[] { "load", "audio load", "audio loaded" }, events);
		Engine.Frame();
		Engine.Frame();
		Assert.Equal(new[] { "load", "audio load", "audio loaded", "game loaded", "update", "update" }, events);

		// The play head counts every block from the first one after the game loaded.
		Engine.RunFor(1);
		Assert.Equal(Engine.audioFramesRendered - 1024, GameState.audioPlayHead.nTotalSamples);
		Assert.True(GameState.audioPlayHead.preciseTiming > 1.9);
	}

	[Fact]
	public void MusicSoundsAndItsChordsFollowTheColour()
	{
		Dictionary<string, float[]> chords = new Dictionary<string, float[]>();
		foreach (string colour in new[] { "red", "blue" })
		{
			Scene s = Support.load();
			Recorder music = Recorder.on(s.mixer, "Music");
			if (colour == "red") Support.showColour(220, 30, 20);
			else Support.showColour(20, 40, 210);
			Engine.RunFor(1);

			// An rms above 0.01 on the Music channel shows that the music is audible at all.
			Assert.True(Support.rms(music.samples) > 0.01);
			// The chord is taken from the image synth's enabled voices, sorted by frequency and
			// rounded to 0.1 Hz.
			ImageSynth chordSynth = Support.field<SequencerSystem<ImageSynth>>(s.music, "imageRenderer").synth;
			chords[colour] = Support.field<List<ImageSynth.Voice>>(chordSynth, "voices")
				.Where(v => v.enabled).Select(v => v.frequency).OrderBy(f => f).ToArray();
		}
		// C3 E3 G3 for red, A2 C3 E3 for blue.
		Assert.Equal(new[] { 130.8f, 164.8f, 196.0f }, chords["red"].Select(f => (float)Math.Round(f, 1)));
		Assert.Equal(new[] { 110.0f, 130.8f, 164.8f }, chords["blue"].Select(f => (float)Math.Round(f, 1)));
	}

	[Fact]
	public void StandingStillPastTheTimePlaysTheNextPiece()
	{
		Scene s = Support.load();
		// With a 1 s limit, a still after half a second changes nothing, but a still after a
		// further second moves on to the next piece.
		s.music.timeBeforeNewPiece = 1;
		Engine.RunFor(0.5f);
		int changes = 0;
		GlobalData.instance().onMusicChange += () => changes++;
		Recorder music = Recorder.on(s.mixer, "Music");

		s.gameState.onUserStill();
		Assert.Equal(0, changes);
		Engine.RunFor(1);
		s.gameState.onUserStill();
		Assert.Equal(1, changes);
		Assert.Equal("Ping", GlobalData.instance().currentMusicPiece.name);
		// The one piece is stopped and played again: it goes on sounding.
		Engine.RunFor(4);
		// 88200 floats is one second of stereo at 44100, so the last second must still be audible.
		Assert.True(Support.rms(music.since(music.samples.Count - 88200)) > 0.01);

		// With a second entry, moving on stops the entry that played.
		List<MusicEntry> pieces = Support.field<List<MusicEntry>>(s.music, "pieces");
		// The added entry reuses the scene's renderers and voice buffers, read from private
		// fields, together with the first piece from Piece.getPieces.
		pieces.Add(new MusicEntry(Piece.getPieces()[0], Support.field<SequencerSystem<FMSynth>>(s.music, "synthRenderer"),
			Support.field<SequencerSystem<ImageSynth>>(s.music, "imageRenderer"),
			Support.field<GenericVoiceBuffer>(s.music, "melodyVoices"), Support.field<GenericVoiceBuffer>(s.music, "chordVoices")));
		s.gameState.onUserStill();
		Assert.Same(pieces[1], GlobalData.instance().currentMusicPiece);
		Assert.False(isPlaying(pieces[0]));
		Assert.True(isPlaying(pieces[1]));
	}

	/// <summary>
	/// An entry counts as playing when its composition's melody piece is playing.
	/// </summary>
	static bool isPlaying(MusicEntry entry)
	{
		MusicComposition composition = Support.field<MusicComposition>(entry, "composition");
		return Support.field<MusicPiece<FMSynth>>(composition, "melodyPiece").isCurrentlyPlaying();
	}

	/// <summary>
	/// Reads each keyboard slot's public voice field in slot order and rounds its frequency to 0.1
	/// Hz.
	/// </summary>
	static float[] keyboardFrequencies(Scene s)
	{
		Array voices = Support.field<Array>(s.synth, "voices");
		return voices.Cast<object>()
			.Select(p => (ImageSynth.Voice)p.GetType().GetField("voice").GetValue(p))
			.Select(v => (float)Math.Round(v.frequency, 1)).ToArray();
	}

	[Fact]
	public void KeysPlayTheKeyboardSynth()
	{
		Scene s = Support.loaded();
		Support.showColour(220, 30, 20);
		Recorder keys = Recorder.on(s.mixer, "Synth Test");
		Engine.RunFor(0.5f);
		// Before any key is pressed, the Synth Test channel is exactly silent.
		Assert.Equal(0, Support.rms(keys.samples));

		Engine.KeyDown(KeyCode.A);
		Engine.RunFor(0.5f);
		int held = keys.samples.Count;
		// A must sound at 261.6 Hz; the octaves on either side are the rivals, measured over the
		// second half of the capture.
		Assert.Equal(261.6, Support.strongest(keys.since(held / 2), 130.8, 261.6, 523.3));
		double loud = Support.rms(keys.samples, held - 4096);

		Engine.KeyUp(KeyCode.A);
		Engine.RunFor(2);
		// Two seconds after release, the last 4096 floats must fall below 5% of the held level.
		Assert.True(Support.rms(keys.samples, keys.samples.Count - 4096) < loud * 0.05);

		// Z moves the keys an octave down.
		Engine.KeyDown(KeyCode.Z);
		Engine.KeyDown(KeyCode.A);
		Engine.RunFor(0.5f);
		// 22050 floats is the last quarter second of stereo.
		Assert.Equal(130.8, Support.strongest(keys.since(keys.samples.Count - 22050), 65.4, 130.8, 261.6));
		Engine.KeyUp(KeyCode.A);

		// Four voices: a fifth key takes the one played longest ago.
		s = Support.loaded();
		foreach (KeyCode k in new[] { KeyCode.A, KeyCode.W, KeyCode.S, KeyCode.E, KeyCode.D })
		{
			Engine.KeyDown(k);
			Engine.RunFor(0.1f);
		}
		// The fifth key, D at 329.6, takes slot 0 from A at 261.6, while W, S and E keep their
		// slots; downs counts all 5 presses.
		Assert.Equal(new[] { 329.6f, 277.2f, 293.7f, 311.1f }, keyboardFrequencies(s));
		Assert.Equal(5, s.synth.downs);
	}

	[Fact]
	public void MetronomeTicksOnceABeatAtItsFrequency()
	{
		Scene s = Support.loaded();
		Recorder ticks = Recorder.on(s.mixer, "Effects");
		Engine.RunFor(3);
		Assert.Equal(440, Support.strongest(ticks.samples, 220, 440, 660, 880));
		// The first gap is skipped; each later gap must lie within one block of 22050 samples.
		List<int> onsets = onsetsInBlocks(ticks.samples);
		// Two beats a second, 22050 samples a beat, heard at block (1024 frames) resolution.
		foreach (int gap in gaps(onsets).Skip(1))
			Assert.InRange(gap * 1024, 22050 - 1024, 22050 + 1024);

		// After changeBaseSpeed(0.5f), the gap is expected to fall to 11025 samples, measured only
		// over audio recorded after the change.
		s.metronome.changeBaseSpeed(0.5f);
		int from = ticks.samples.Count;
		Engine.RunFor(2);
		foreach (int gap in gaps(onsetsInBlocks(ticks.since(from))).Skip(1))
			Assert.InRange(gap * 1024, 11025 - 1024, 11025 + 1024);
	}

	/// <summary>
	/// At least three onsets are required, so at least one gap remains once the first is skipped.
	/// </summary>
	static IEnumerable<int> gaps(List<int> onsets)
	{
		Assert.True(onsets.Count >= 3);
		for (int i = 1; i < onsets.Count; i++) yield return onsets[i] - onsets[i - 1];
	}

	/// <summary>
	/// Blocks of 1024 frames where the level jumps up.
	/// </summary>
	static List<int> onsetsInBlocks(List<float> stereo)
	{
		List<int> onsets = new List<int>();
		double previous = 0;
		// Each block is 2048 floats, or 1024 stereo frames; a partial block at the end is ignored.
		for (int b = 0; (b + 1) * 2048 <= stereo.Count; b++)
		{
			double level = Support.rms(stereo, b * 2048, 2048);
			// An onset needs a level above 0.01 and more than four times the level of the block
			// before, so a steady tone counts once and silence never counts.
			if (level > 0.01 && level > previous * 4) onsets.Add(b);
			previous = level;
		}
		return onsets;
	}

	[Fact]
	public void DiagnosticsDrawTimingAndMovementRowsAndMeasureTheMixer()
	{
		Scene s = Support.loaded();
		Engine.RunFor(0.5f);
		// The rows are labels at x 0 with y below 100, sorted top down: timing first, then the
		// velocity and gyro magnitudes.
		List<string> rows = Engine.labels.Where(l => l.Key.x == 0 && l.Key.y < 100).OrderBy(l => l.Key.y).Select(l => l.Value).ToList();
		Assert.Equal(3, rows.Count);
		Assert.Contains(" ms (", rows[0]);
		Assert.Contains("fps", rows[0]);
		Assert.StartsWith("vel.mag", rows[1]);
		Assert.StartsWith("gyro.mag", rows[2]);

		List<Blunt.Sound.Mixer.Reading> readings = s.mixer.getReadings();
		// The Effects channel must report 1024-frame readings with some left peak.
		Assert.Contains(readings, r => r.channelName == "Effects" && r.sampleFrames == 1024 && r.smoothedSquarePeakLeft > 0);
	}

	[Fact]
	public void MovingAndStandingStillFollowTheAxis()
	{
		Support.loaded();
		List<float> moves = new List<float>(), stills = new List<float>();
		GameState.instance().onUserMove += () => moves.Add(Time.time);
		GameState.instance().onUserStill += () => stills.Add(Time.time);

		// Holding the axis at 1 for 3 s raises onUserMove once, not once per frame.
		Engine.SetAxis("Horizontal", 1);
		Engine.RunFor(3);
		Assert.Single(moves);
		Assert.Empty(stills);

		Engine.SetAxis("Horizontal", 0);
		// No still comes within half a second of letting go; it must come within the next 3 s,
		// between 2 and 2.5 s after the move.
		Engine.RunFor(0.5f);
		Assert.Empty(stills);
		Engine.RunFor(3);
		Assert.Single(stills);
		Assert.InRange(stills[0] - moves[0], 2, 2.5f);
	}

	[Fact]
	public void VisualsFollowTheProfileCameraAndTime()
	{
		Scene s = Support.loaded();
		Support.showColour(220, 30, 20, 4);
		Engine.cameraRotation = 90;
		Engine.RunFor(1);

		Vector3[] points = s.harmonics.GetComponent<LineRenderer>().positions;
		// The 16 points run over x from -0.5 to 0.4375 in steps of 1/16, and each y is the red
		// channel's transformed value at that index.
		Assert.Equal(16, points.Length);
		for (int i = 0; i < 16; i++)
		{
			Assert.Equal(i / 16f - 0.5f, points[i].x, 4);
			Assert.Equal((float)s.video.tsfImage.red[i], points[i].y, 4);
		}
		// Points 0 and 2 must differ, so the line is not flat.
		Assert.NotEqual(points[0].y, points[2].y);

		Assert.Same(GlobalData.instance().mainVideo, s.cameraText.GetComponent<Renderer>().material.mainTexture);
		// The webcam's 90 degree rotation turns the camera quad to 90 degrees about y.
		Assert.Equal(90, s.cameraText.transform.eulerAngles.y, 2);
		// Started on the first frame, 1.1 s ago, at 100 degrees a second.
		Assert.Equal(110, s.rotate.transform.eulerAngles.y, 1);
		// The master object must be parented to the audio object's transform.
		Assert.Same(s.audio.transform, s.master.transform.parent);
	}

	[Fact]
	public void LoggedLinesShowInTheOverlay()
	{
		Support.loaded();
		Debug.Log("a line for the overlay");
		// One frame is enough for the logged line to reach the overlay's labels.
		Engine.Frame();
		Assert.Contains(Engine.labels, l => l.Value == "a line for the overlay");
	}
}
