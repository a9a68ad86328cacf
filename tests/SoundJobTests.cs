/*
 * Exercises the game's sound path end to end. Camera frames from Support.showColour become colour,
 * intensity and frequency readings in GlobalData, and those readings steer the image synthesizer
 * and the scene's effect mixes. The mixer and the filter, phaser, valve, limiter, reverb and
 * spatializer effects are then fed hand-made sine, constant and impulse buffers. The sound presets
 * are rendered through FMSynth and measured by RMS and by the strongest of a few candidate
 * frequencies. Every test starts from Support.load or Support.loaded, because GlobalData and the
 * clock are shared statics, and advances time with Engine.Frame or Engine.RunFor before asserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blunt.ImageSignalTransforms;
using Blunt.Sound;
using Blunt.Synthesis;
using SoundPrefabs;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// The picture analysis, the effects, the mixer and the sound presets.
/// </summary>
public class SoundJobTests
{
	/// <summary>
	/// Builds interleaved stereo with the same sample in both channels, frames * 2 floats long; at
	/// Rate 44100 a 200 Hz sine repeats every 220.5 frames, so 441 floats cover one stereo period.
	/// </summary>
	static float[] sine(double hz, float amplitude, int frames = 4096)
	{
		float[] data = new float[frames * 2];
		for (int i = 0; i < frames; i++)
			data[2 * i] = data[2 * i + 1] = amplitude * (float)Math.Sin(2 * Math.PI * hz * i / Support.Rate);
		return data;
	}

	/// <summary>
	/// The left channel of interleaved stereo, as a mono buffer.
	/// </summary>
	static float[] left(float[] stereo)
	{
		return stereo.Where((x, i) => i % 2 == 0).ToArray();
	}

	/// <summary>
	/// Largest absolute value from index from onward; callers pass an offset to skip a filter's
	/// settling at the start of a block or, with 2, the impulse frame itself.
	/// </summary>
	static float peak(float[] data, int from = 0)
	{
		return data.Skip(from).Max(x => Math.Abs(x));
	}

	/// <summary>
	/// Runs a synthesizer for the given seconds of sound.
	/// </summary>
	static List<float> render(SoundStage synth, float seconds)
	{
		List<float> samples = new List<float>();
		// The bound is fractional, so the count rounds up: 0.1 s gives 4410 / 1024 ≈ 4.3, which
		// runs five blocks or 5120 frames.
		for (int b = 0; b < seconds * Support.Rate / 1024; b++)
		{
			float[] block = new float[2048];
			synth.process(block, 1024, 2, true);
			samples.AddRange(block);
		}
		return samples;
	}

	[Fact]
	public void CameraFramesBecomeColourAndFrequency()
	{
		Scene s = Support.loaded();
		int updates = 0;
		GlobalData g = GlobalData.instance();
		g.onDataUpdate += () => updates++;
		// No picture has been analysed yet, so the transformed image is still null.
		Assert.Null(s.video.tsfImage);

		Support.showColour(220, 30, 20);
		Engine.Frame();
		Assert.Equal(1, updates);
		Assert.Equal(ColourComponent.Red, g.dominantColour);
		Assert.True(g.colourValueDeviations.red > 0.7f && g.colourValueDeviations.green == 0 && g.colourValueDeviations.blue == 0);
		Assert.Same(s.video.tsfImage, g.imageSynthTexture);
		Assert.Equal(16, s.video.tsfImage.bufferSize);
		// Intensity is the channel sum over 3 * 255: 270 / 765 ≈ 0.353.
		Assert.Equal((220 + 30 + 20) / 765f, g.intensity, 3);
		int flat = g.dominantImageFrequency;

		// Stripes every 4 rows of 32: a period of 4 of the 16 samples, FFT bin 4.
		Support.showColour(40, 200, 60, 4);
		Engine.Frame();
		Assert.Equal(0, flat);
		Assert.Equal(3, g.dominantImageFrequency);
	}

	[Fact]
	public void ImageSynthSoundsOnceAProfileArrives()
	{
		Support.loaded();
		ImageSynth synth = new ImageSynth();
		ImageSynth.Voice voice = (ImageSynth.Voice)synth.createVoice();
		voice.addOscillator(1, 1);
		voice.adsr.setADSR(10, 500, -12, 1000);
		voice.setPitch(EnvironmentTuning.A4);
		voice.play(0);
		// With a voice playing but no image profile yet, the synth renders silence.
		Assert.Equal(0, Support.rms(render(synth, 0.1f)));

		Support.showColour(220, 30, 20);
		Engine.Frame();
		List<float> sound = render(synth, 0.5f);
		Assert.True(Support.rms(sound) > 0.01);
		// Of 220, 440 and 880 Hz the strongest is the voice's A4 pitch, not an octave.
		Assert.Equal(440, Support.strongest(sound, 220, 440, 880));

		// The next profile fades in over twice the time since the last one (a frame).
		Engine.Frame();
		// The private sMat1 field is read by reflection, and its omega field by reflection on its
		// runtime type.
		object basis = Support.field<object>(synth, "sMat1");
		float omega = (float)basis.GetType().GetField("omega").GetValue(basis);
		// omega is one over the fade length in samples: two frames of 1/60 s at 44100 Hz make 1470
		// samples, so omega times 1470 should be about 1.
		Assert.InRange(omega * Support.Rate * 2 / 60, 0.99, 1.01);
	}

	[Fact]
	public void ColourDeviationsShapeTheEffectsSmoothly()
	{
		Scene s = Support.loaded();
		Support.showColour(220, 30, 20);
		// After 0.2 s the valve mix has moved off zero but covered under half the red deviation,
		// so the change is smoothed, not set at once.
		Engine.RunFor(0.2f);
		float red = GlobalData.instance().colourValueDeviations.red;
		Assert.InRange(s.valve.mix, 0.01f, red * 0.5f);
		Engine.RunFor(6);
		Assert.Equal(red, s.valve.mix, 2);
		// A red picture leaves the reverb and phaser, which follow blue and green, at zero.
		Assert.Equal(0, s.reverb.mix, 2);
		Assert.Equal(0, s.phaser.depth, 2);

		Support.showColour(20, 40, 210);
		Engine.RunFor(6);
		Assert.Equal(GlobalData.instance().colourValueDeviations.blue, s.reverb.mix, 2);
		Assert.Equal(0, s.valve.mix, 2);

		Support.showColour(30, 200, 40);
		Engine.RunFor(6);
		Assert.Equal(GlobalData.instance().colourValueDeviations.green, s.phaser.depth, 2);
	}

	[Fact]
	public void MixerSumsItsChannelsAndMeasuresThem()
	{
		Support.load();
		GameObject o = new GameObject("Test Mixer");
		Mixer mixer = o.AddComponent<Mixer>();
		// Each sample starts at 0.05, so the result 0.35 = 0.05 + 0.1 + 0.2 shows the channels are
		// added onto what the buffer already holds.
		float[] data = Enumerable.Repeat(0.05f, 2048).ToArray();
		Constant a1 = new Constant(0.1f);
		mixer.getChannel("a").addStage(a1);
		mixer.getChannel("b").addStage(new Constant(0.2f));
		Assert.Throws<InvalidOperationException>(() => mixer.getChannel("a").addStage(a1));

		Engine.RunFor(0.1f);
		mixer.OnAudioFilterRead(data, 2);
		Assert.Equal(Mixer.ErrorCodes.Disabled, mixer.getCurrentError());
		mixer.setIsEnabled(true);
		mixer.OnAudioFilterRead(new float[3072], 3);
		Assert.Equal(Mixer.ErrorCodes.UnsupportedNumberOfChannels, mixer.getCurrentError());

		mixer.enableMixerMeasurements(true);
		mixer.OnAudioFilterRead(data, 2);
		Assert.Equal(Mixer.ErrorCodes.None, mixer.getCurrentError());
		Assert.All(data, x => Assert.Equal(0.35f, x, 5));
		Mixer.Reading a = mixer.getReadings().Single(r => r.channelName == "a");
		// Peak hold: an equal sample does not renew the peak, which decays by readingFilterCoeff.
		Assert.InRange(a.smoothedSquarePeakLeft, 0.0099f, 0.01f);
		// A square peak of 0.01 is 10 · log10(0.01) = −20 dB, matching channel a's 0.1 level.
		Assert.InRange(a.getMaxDBReadingForChannels(), -20.05f, -20f);
		Assert.Equal(1024, a.sampleFrames);
	}

	/// <summary>
	/// Adds a fixed value to every interleaved sample so mixer sums can be predicted exactly.
	/// </summary>
	class Constant : SoundStage
	{
		float value;
		public Constant(float v) { value = v; }
		public void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty)
		{
			for (int i = 0; i < nSampleFrames * channels; i++) data[i] += value;
		}
	}

	[Fact]
	public void FilterAndPhaserWorkByTheirSettings()
	{
		Support.load();
		GameObject o = new GameObject("Effects");
		FilterEffect filter = o.AddComponent<FilterEffect>();
		filter.cutoff = 1000;
		filter.Q = 0.7f;
		filter.lpMix = 1;
		filter.depth = 1;
		float[] high = sine(8000, 0.5f);
		filter.OnAudioFilterRead(high, 2);
		Assert.Equal(0.5f, peak(high), 5);
		filter.isEnabled = true;
		filter.OnAudioFilterRead(high, 2);
		// Once enabled, after the first 1024 frames the 8 kHz peak falls below a tenth of the
		// input.
		Assert.True(peak(high, 2048) < 0.05f);
		float[] mono = left(sine(8000, 0.5f));
		filter.OnAudioFilterRead(mono, 1); // one channel: every sample is a frame
		Assert.True(peak(mono, 1024) < 0.05f);

		PhaserEffect phaser = o.AddComponent<PhaserEffect>();
		phaser.ldmin = phaser.rdmin = 0.1f;
		phaser.ldmax = phaser.rdmax = 0.6f;
		phaser.llfoFreq = phaser.rlfoFreq = 1;
		phaser.isEnabled = true;
		float[] dry = sine(500, 0.5f), wet = sine(500, 0.5f);
		phaser.OnAudioFilterRead(wet, 2);
		Assert.Equal(dry, wet);
		phaser.depth = 1;
		phaser.OnAudioFilterRead(wet, 2);
		// At depth 1 some samples move by more than 0.2 from the dry sine.
		Assert.True(dry.Zip(wet, (a, b) => Math.Abs(a - b)).Max() > 0.2f);
		float[] monoWet = left(sine(500, 0.5f));
		phaser.OnAudioFilterRead(monoWet, 1);
		Assert.True(left(dry).Zip(monoWet, (a, b) => Math.Abs(a - b)).Max() > 0.2f);
	}

	[Fact]
	public void ValveSaturatesByMixAndLimiterHoldsPeaks()
	{
		Support.load();
		GameObject o = new GameObject("Effects");
		ValveEffect valve = o.AddComponent<ValveEffect>();
		valve.rollOff = 20000;
		valve.gain = 5;
		valve.mix = 1;
		float[] signal = sine(200, 0.8f);
		valve.OnAudioFilterRead(signal, 2);
		Assert.Equal(sine(200, 0.8f), signal);
		valve.enabled = true;
		valve.mix = 0;
		valve.OnAudioFilterRead(signal, 2);
		Assert.Equal(sine(200, 0.8f), signal);
		// Only positive half waves are squashed (arctan); the output is scaled by 1 / (2 + gain / 5).
		ValveEffect fresh = o.AddComponent<ValveEffect>();
		fresh.rollOff = 20000;
		fresh.gain = 5;
		fresh.enabled = true;
		fresh.mix = 1;
		fresh.OnAudioFilterRead(signal, 2);
		// 440 floats are about one period of the 200 Hz stereo sine.
		float[] firstPeriod = signal.Take(440).ToArray();
		Assert.InRange(firstPeriod.Max(), 0.35f, 0.45f);
		// The bounds are lopsided: positive peaks fall well below the 0.8 input while negative
		// peaks grow past it.
		Assert.InRange(firstPeriod.Min(), -1.4f, -1.2f);
		ValveEffect mono = o.AddComponent<ValveEffect>();
		mono.rollOff = 20000;
		mono.gain = 5;
		mono.enabled = true;
		float[] one = left(sine(200, 0.8f));
		mono.OnAudioFilterRead(one, 1);
		// Mono processing gives the same samples as the left channel of the stereo run.
		Assert.Equal(left(signal), one);

		LimiterEffect limiter = o.AddComponent<LimiterEffect>();
		float[] loud = sine(200, 2);
		limiter.OnAudioFilterRead(loud, 2);
		// A sine of amplitude 2 is held to about 0.95 with the limiter's starting settings.
		Assert.InRange(peak(loud), 0.94f, 0.95f + 1e-4f);
		float[] loudMono = left(sine(200, 2));
		limiter.OnAudioFilterRead(loudMono, 1);
		Assert.InRange(peak(loudMono), 0.94f, 0.95f + 1e-4f);
		Assert.True(limiter.currentReductionInDBs < 0);
		float[] quiet = sine(200, 0.1f);
		limiter.release = 0.0001f;
		// A tiny release and a silent block let the gain recover before the quiet sine, which then
		// passes unchanged.
		limiter.OnAudioFilterRead(new float[2048], 2);
		limiter.OnAudioFilterRead(quiet, 2);
		Assert.Equal(sine(200, 0.1f), quiet);
	}

	[Fact]
	public void ReverbLeavesATailAndSpatializerFadesWithDistance()
	{
		Scene s = Support.loaded();
		Schroeder reverb = new GameObject("Reverb").AddComponent<Schroeder>();
		float[] impulse = new float[8192];
		impulse[0] = impulse[1] = 1;
		float[] untouched = (float[])impulse.Clone();
		reverb.OnAudioFilterRead(impulse, 2);
		Assert.Equal(untouched, impulse);

		reverb.mix = 0.5f;
		float[] block = new float[8192];
		block[0] = block[1] = 1;
		reverb.OnAudioFilterRead(block, 2);
		float[] tail = new float[8192];
		reverb.OnAudioFilterRead(tail, 2);
		// Past the impulse frame the same block carries reverb, and the next silent block still
		// holds a tail.
		Assert.True(peak(block, 2) > 0.01f);
		Assert.True(peak(tail) > 0.01f);

		float near = s.spatializer.volume;
		// Moving the listener 3 units away cuts the spatializer volume below a fifth.
		s.listener.position = new Vector3(3, 0, 0);
		Engine.Frame();
		Assert.True(s.spatializer.volume < near * 0.2f);
		float[] mono = { 1, 1, 1 };
		// OnAudioFilterRead is not public, so it is invoked by reflection; each mono sample of 1
		// comes out as the volume.
		typeof(Spatializer).GetMethod("OnAudioFilterRead", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.Invoke(s.spatializer, new object[] { mono, 1 });
		Assert.All(mono, x => Assert.Equal(s.spatializer.volume, x));
	}

	[Fact]
	public void SoundPresetsSoundThroughAnFMSynth()
	{
		Support.load();
		double[] decay = new double[2];
		for (int i = 0; i < 2; i++)
		{
			FMSynth synth = new FMSynth();
			LandSound land = new LandSound(synth);
			land.initializeWithVoices(2);
			land.play(0, i);
			List<float> sound = render(synth, 1);
			double start = Support.rms(sound, 0, 4096);
			// Index 22050 in interleaved floats is 11025 frames, 0.25 s in; its ratio to the
			// opening RMS measures the decay for setting i.
			decay[i] = Support.rms(sound, 22050, 4096) / start;
		}
		Assert.True(decay[1] > decay[0] * 10);

		FMSynth windSynth = new FMSynth();
		BlowingWind wind = new BlowingWind(windSynth);
		wind.initializeWithVoices(1);
		wind.stealOldestVoice().play(0);
		Assert.Equal(0, Support.rms(render(windSynth, 0.2f)));
		wind.setBlowingIntensity(1, 10);
		Assert.True(Support.rms(render(windSynth, 0.2f)) > 0);

		FMSynth toneSynth = new FMSynth();
		ShepardTone tone = new ShepardTone(toneSynth, 4, 1);
		tone.initializeWithVoices(1);
		tone.play(0, 110);
		FMSynth.Voice voice = tone.stealOldestVoice();
		List<float> first = render(toneSynth, 0.5f);
		float omega = voice.operators[1].omega;
		tone.setProgress(0.25f);
		render(toneSynth, 0.1f);
		Assert.True(Support.rms(first) > 0);
		// setProgress(0.25) doubles operator 1's omega, one octave up.
		Assert.Equal(omega * 2, voice.operators[1].omega, 5);

		FMSynth bellSynth = new FMSynth();
		SoundPrefabs.Instruments.Metallophone bell = new SoundPrefabs.Instruments.Metallophone(bellSynth);
		bell.initializeWithVoices(1);
		Blunt.Synthesis.Voice note = ((GenericVoiceBuffer)bell).stealOldestVoice();
		note.setPitch(EnvironmentTuning.A4);
		note.play(0);
		List<float> bellSound = render(bellSynth, 0.3f);
		Assert.True(Support.rms(bellSound) > 0.01);
		// The metallophone sounds slightly flat of A4, at 440 · 0.9975 ≈ 438.9 Hz.
		Assert.Equal(440 * 0.9975, Support.strongest(bellSound, 220, 440 * 0.9975, 880), 3);
	}
}
