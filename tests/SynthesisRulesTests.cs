/*
 * Checks synthesis and sequencing rules against exact numbers. The state-variable low pass, the
 * oscillator and resonator designs and the ADSR envelope are stepped sample by sample and compared
 * with closed forms. PlayHead's bar, beat and sixteenth arithmetic is checked at fixed positions.
 * Sequencer, CallbackSequencer and MusicPiece are driven by running an FMSynth until its play head
 * passes a beat, and RandomSequenceList is checked for warnings on empty banks, bank switching,
 * zero steps, bar alignment, weights and preferred follow-ups.
 */
using System;
using System.Collections.Generic;
using Blunt.Filters;
using Blunt.Probability.Music;
using Blunt.Sound.GenerativeMusic;
using Blunt.Synthesis;
using UnityEngine;
using Xunit;

public class SynthesisRulesTests
{
	/// <summary>
	/// At 44100 Hz, 22050 samples per beat is two beats a second, so 55125 samples are 2.5 beats.
	/// </summary>
	const double SamplesPerBeat = 22050;
	// The play head moves in chunks of the synth's latency, so events land up to one chunk late.
	const double Chunk = 128 / SamplesPerBeat;

	/// <summary>
	/// Feeds zeroed 1024-frame blocks until the play head reaches beats; it can pass the target by
	/// up to a block, so later checks measure from now rather than from the target.
	/// </summary>
	static void runTo(FMSynth synth, double beats)
	{
		while (synth.getPlayHead().preciseTiming < beats) synth.process(new float[1024 * 2], 1024, 2, true);
	}

	static double now(FMSynth synth)
	{
		return synth.getPlayHead().preciseTiming;
	}

	// Gain in dB of the left and right channels (right fed at half level) of a sine, once settled.
	static double[] filterGainDb(double hz)
	{
		FilterEffect.Filter f = new FilterEffect.Filter();
		f.lpMix = 1;
		f.depth = 1;
		f.svfs[0].design(1000, 0.707f);
		f.svfs[1].design(1000, 0.707f);
		// 24 blocks of 1024 frames, of which only the last 8 are measured, so the filter's
		// start-up transient stays out of the sums.
		const int frames = 1024, blocks = 24;
		double inSq = 0, leftSq = 0, rightSq = 0;
		for (int b = 0; b < blocks; b++)
		{
			float[] data = new float[frames * 2];
			for (int i = 0; i < frames; i++)
			{
				float s = (float)Math.Sin(2 * Math.PI * hz * (b * frames + i) / 44100);
				data[2 * i] = s;
				// The right channel is fed at half level and its square is scaled back by 4, so
				// both channels should report the same gain.
				data[2 * i + 1] = 0.5f * s;
			}
			float[] input = (float[])data.Clone();
			f.process(data, frames, 2, false);
			if (b < blocks - 8) continue;
			for (int i = 0; i < frames; i++)
			{
				inSq += input[2 * i] * input[2 * i];
				leftSq += data[2 * i] * data[2 * i];
				rightSq += 4 * data[2 * i + 1] * data[2 * i + 1];
			}
		}
		// Power ratios in dB: a ratio of 0.5 at the cutoff reads about −3 dB.
		return new[] { 10 * Math.Log10(leftSq / inSq), 10 * Math.Log10(rightSq / inSq) };
	}

	[Fact]
	public void StateVariableLowPassHasItsCutoffWhereDesigned()
	{
		Assert.Equal(44100f, EnvironmentTuning.sampleRate);
		// With Q 0.707 the gain is about −3 dB at the 1000 Hz design point, flat at 100 Hz and
		// below −30 dB at 10 kHz.
		foreach (double g in filterGainDb(1000)) Assert.InRange(g, -3.2, -2.8);
		foreach (double g in filterGainDb(100)) Assert.InRange(g, -0.1, 0.1);
		foreach (double g in filterGainDb(10000)) Assert.True(g < -30, "10 kHz gain " + g);

		FilterEffect.Filter f = new FilterEffect.Filter();
		f.lpMix = 1;
		f.depth = 1;
		f.svfs[0].design(1000, 0.707f);
		float[] data = { 1, 1, 0.5f, 0.5f };
		f.process(data, 2, 2, true); // an empty channel is left alone
		Assert.Equal(new[] { 1f, 1f, 0.5f, 0.5f }, data);
	}

	[Fact]
	public void OscillatorAndResonatorDesignsTurnAtTheirFrequency()
	{
		// The recurrence y[n] = coeff · y[n−1] − y[n−2] follows sin(n·w) only if coeff is 2 cos w,
		// with d1 and d2 acting as the samples at n = −1 and −2.
		SimpleOscillator o = Design.designOscillator(1000);
		double w = 2 * Math.PI * 1000 / 44100;
		float y1 = o.d1, y2 = o.d2;
		for (int n = 0; n < 200; n++)
		{
			float y = o.coeff * y1 - y2;
			Assert.InRange(y - Math.Sin(n * w), -1e-3, 1e-3);
			y2 = y1;
			y1 = y;
		}

		// At 441 Hz one turn takes 100 samples, so 25 rotation steps carry (x, y) a quarter turn
		// to (0, 1) and 100 steps bring it back to (1, 0).
		ComplexResonator c = Design.designResonator(441);
		float x = c.x, yy = c.y;
		for (int n = 1; n <= 100; n++)
		{
			float nx = x * c.cosine - yy * c.sine;
			yy = x * c.sine + yy * c.cosine;
			x = nx;
			if (n == 25)
			{
				Assert.Equal(0, x, 3);
				Assert.Equal(1, yy, 3);
			}
		}
		Assert.Equal(1, x, 3);
		Assert.Equal(0, yy, 3);
	}

	[Fact]
	public void PlayHeadPositionAndDistances()
	{
		PlayHead ph = new PlayHead();
		ph.advance(55125); // 2.5 beats
		Assert.Equal(2.5, ph.preciseTiming, 9);
		Assert.Equal(0, ph.bars);
		Assert.Equal(2, ph.beats);
		// divs counts sixteenths within the beat: half a beat is 8.
		Assert.Equal(8, ph.divs);
		Assert.Equal(55125 / 44100.0, ph.timeInSeconds, 5);

		// Bars are 4 beats, so from beat 2.5 the next bar is 1.5 away.
		Assert.Equal(1.5, ph.getDistanceToNextBar(0, 0, 0, 0).beats, 9);
		Assert.Equal(1.5, ph.getDistanceToNextBar(1, 0, 0, 0).beats, 9);
		Assert.Equal(3.5, ph.getDistanceToNextBar(0, 2, 0, 0).beats, 9); // beat 2 of this bar has passed
		Assert.Equal(2.5, ph.getDistanceToNextBar(0, 5, 0, 0).beats, 9); // 5 beats: one bar and one beat
		Assert.Equal(0.5, ph.getDistanceToNextBeat().beats, 9);

		// 2.5 + 3 beats = 5.5: bar 1, beat 1, eight sixteenths.
		ph.advance(22050 * 3); // 5.5 beats
		Assert.Equal(1, ph.bars);
		Assert.Equal(1, ph.beats);
		Assert.Equal(8, ph.divs);
		Assert.Equal(3.0, ph.quantization, 5);
		Assert.Equal(2.5, ph.getDistanceToNextBar(2, 0, 0, 0).beats, 9); // next even bar: beat 8
		Assert.Equal(0.5, ph.getDistanceToNextBar(0, 0, 0, 2f).beats, 9);

		int[][] args = { new[] { 0, 0, 0 }, new[] { 1, 0, 0 }, new[] { 2, 0, 0 }, new[] { 0, 2, 0 }, new[] { 0, 1, 8 }, new[] { 0, 6, 4 } };
		// Given the same position, the static form agrees with the instance method to 12 places
		// for each argument set.
		foreach (int[] a in args)
			Assert.Equal(ph.getDistanceToNextBar(a[0], a[1], a[2], 0.25f).beats,
				PlayHead.getDistanceToNextBar(ph.preciseTiming, a[0], a[1], a[2], 0.25f).beats, 12);

		PlayHead onBeat = new PlayHead();
		onBeat.advance(22050 * 2);
		// Exactly on beat 2 the distance is zero, not a full beat.
		Assert.Equal(0.0, onBeat.getDistanceToNextBeat().beats);
		Assert.Equal(0.0, onBeat.getDistanceToNextBar(0, 2, 0, 0).beats); // exactly on the target point
		onBeat.advance(100);
		// 100 samples past beat 2, the next sixteenth is 33/16 = 2.0625 beats.
		Assert.Equal(33 / 16.0 - onBeat.preciseTiming, onBeat.getDistanceToNextDivision().beats, 9);
		Assert.InRange(onBeat.getDistanceToNextDivision().beats, 0, 1 / 16.0);

		// 1 bar, 2 beats, 8 sixteenths and 0.25 add up to 4 + 2 + 0.5 + 0.25 = 6.75 beats.
		Assert.Equal(6.75, PlayHead.createTimeOffset(1, 2, 8, 0.25f).beats, 9);
	}

	[Fact]
	public void EnvelopeAttacksDecaysToSustainAndReleasesToZero()
	{
		ADSREnvelope env = new ADSREnvelope();
		// Times are in milliseconds at 44100 Hz: a 10 ms attack is 441 samples, a 50 ms decay
		// about 2205, and a −6 dB sustain is 10^(−6/20) ≈ 0.501.
		env.setADSR(10, 50, -6, 20);
		Assert.Equal(440, env.attackTime); // 441 samples, down to a multiple of 4
		float s = env.sustainLevel;
		Assert.Equal(0.501f, s, 3);

		List<float> output = new List<float>();
		for (int b = 0; b < 30; b++)
		{
			float[] buf = new float[1024];
			env.processBatch2(buf, buf.Length);
			output.AddRange(buf);
			if (b == 0) Assert.Equal(ADSREnvelope.Stage.Decay, env.stage);
		}
		// The attack is a linear ramp of i / 440 over its first 440 samples.
		for (int i = 0; i < 440; i++) Assert.Equal(i / 440f, output[i], 4);
		float excess = 439 / 440f - s;
		Assert.Equal(s + excess * env.decayPole, output[440], 4);
		for (int i = 441; i < 1024; i++) Assert.True(output[i] < output[i - 1] && output[i] > s);
		// 0.0631 is 10^(−24/20), so the excess over sustain has fallen by 24 dB 2204 samples into
		// the decay.
		Assert.Equal(s + excess * 0.0631f, output[440 + 2204], 3); // -24 dB after the decay time
		Assert.Equal(s, output[output.Count - 1]); // the tail is flushed to the sustain level

		env.release();
		float[] rel = new float[1024];
		env.processBatch2(rel, rel.Length);
		Assert.Equal(ADSREnvelope.Stage.Release, env.stage);
		// The first release sample is the sustain level times releasePole.
		Assert.Equal(s * env.releasePole, rel[0], 5);
		for (int b = 0; b < 7; b++) env.processBatch2(rel, rel.Length);
		// After eight blocks the release has reached exactly zero, both in the output and in
		// auxVol.
		Assert.Equal(0f, rel[rel.Length - 1]);
		Assert.Equal(0f, env.auxVol);

		// A VCA starts at -64 dB, and the attack grows by attackPole per sample until it passes 1.
		ADSREnvelope ramp = new ADSREnvelope();
		ramp.isVCA = true;
		ramp.setADSR(10, 50, -6, 20);
		float[] r = new float[1024];
		ramp.processVCA(r, r.Length);
		Assert.Equal(ramp.attackStart, r[0]);
		int k = 1;
		for (; r[k - 1] * ramp.attackPole <= 1; k++) Assert.Equal(r[k - 1] * ramp.attackPole, r[k], 6);
		Assert.InRange(k, 258, 266); // -64 dB to 0 dB at 108 dB per 441 samples
		// The first decay sample of the VCA starts from full level 1, not from a value past 1.
		Assert.Equal((1 - s) * ramp.decayPole + s, r[k], 5);
		Assert.Equal(ADSREnvelope.Stage.Decay, ramp.stage);

		// processBatch keeps the full level, so a release from decay starts where it was.
		ADSREnvelope batch = new ADSREnvelope();
		batch.setADSR(10, 50, -6, 20);
		float[] decaying = new float[1024], releasing = new float[1024];
		batch.processBatch(decaying, decaying.Length);
		Assert.Equal(ADSREnvelope.Stage.Decay, batch.stage);
		batch.release();
		batch.processBatch(releasing, releasing.Length);
		// The release picks up at the last decay sample and then falls by releasePole.
		Assert.Equal(decaying[1023], releasing[0], 5);
		Assert.Equal(decaying[1023] * batch.releasePole, releasing[1], 5);

		// Stepping every other sample, the decay still lasts its time in samples.
		ADSREnvelope half = new ADSREnvelope();
		half.downSamplingRate = 2;
		half.setADSR(10, 50, -6, 20);
		float[] h = new float[4096];
		half.processBatch2(h, h.Length);
		// With downSamplingRate 2 the attack takes 220 steps of two samples, so its last value is
		// 219/220, and the decay still reaches −24 dB of its excess 2204 samples after sample 440.
		Assert.Equal(s + (219 / 220f - s) * 0.0631f, h[440 + 2204], 3);
	}

	[Fact]
	public void SequencerRepeatsEveryBeatAndDropsAOneShotNoteAfterItsRelease()
	{
		FMSynth synth = new FMSynth();
		Sequencer<FMSynth> seq = new Sequencer<FMSynth>(synth);
		SoundPrefabs.Metronome buf = new SoundPrefabs.Metronome(synth);
		buf.initializeWithVoices(2);
		List<double> plays = new List<double>(), releases = new List<double>();
		Sequencer<FMSynth>.SequencerToken t = seq.sequenceEvery(buf, 0.0, 1.0);
		t.onPlay = () => plays.Add(now(synth));
		t.onRelease = () => releases.Add(now(synth));
		runTo(synth, 4.5);

		// Notes at beats 0 to 4 make five plays by beat 4.5, and each later play may land up to
		// one Chunk past a whole beat.
		Assert.Equal(5, plays.Count);
		Assert.Equal(0.0, plays[0]);
		for (int i = 1; i < plays.Count; i++)
		{
			Assert.InRange(plays[i] - plays[i - 1], 1.0, 1.0 + Chunk + 1e-9);
			// Release length equals the period: one release, in the restarting callback.
			Assert.Equal(plays[i], releases[i - 1]);
		}
		Assert.Equal(4, releases.Count);

		Assert.Throws<ArgumentException>(() => seq.sequenceEvery(buf, 0.0, 0.0));
		Assert.Throws<ArgumentException>(() => seq.sequenceEvery(buf, 0.0, -1.0));

		FMSynth synth2 = new FMSynth();
		Sequencer<FMSynth> seq2 = new Sequencer<FMSynth>(synth2);
		SoundPrefabs.Metronome buf2 = new SoundPrefabs.Metronome(synth2);
		buf2.initializeWithVoices(2);
		runTo(synth2, 1.0);
		double start = now(synth2);
		List<double> plays2 = new List<double>(), releases2 = new List<double>();
		// sequenceIn plays once, 0.5 beats after start, and lengthToRelease 0.5 puts its release
		// at start + 1.0.
		Sequencer<FMSynth>.SequencerToken n = seq2.sequenceIn(buf2, 0.5, 1.0);
		n.lengthToRelease = 0.5;
		n.onPlay = () => plays2.Add(now(synth2));
		n.onRelease = () => releases2.Add(now(synth2));
		runTo(synth2, start + 5);

		Assert.Single(plays2);
		Assert.InRange(plays2[0], start + 0.5, start + 0.5 + Chunk);
		Assert.Single(releases2); // released once, half way through
		Assert.InRange(releases2[0], start + 1.0, start + 1.0 + Chunk); // counted from the due start
	}

	[Fact]
	public void CallbackTokenFiresOncePerArming()
	{
		FMSynth synth = new FMSynth();
		CallbackSequencer<FMSynth> cbs = new CallbackSequencer<FMSynth>(synth);
		List<double> fired = new List<double>();
		CallbackSequencer<FMSynth>.Token token = cbs.createCallbackToken((t, p) => fired.Add(p.preciseTiming));

		// Armed once for one beat ahead, the token fires once even though the run goes on to beat
		// 3.
		token.callbackIn(1.0);
		runTo(synth, 3.0);
		Assert.Single(fired);
		Assert.InRange(fired[0], 1.0, 1.0 + Chunk);

		double t0 = now(synth);
		token.callbackIn(0.5);
		runTo(synth, t0 + 1.5);
		Assert.Equal(2, fired.Count);
		Assert.InRange(fired[1], t0 + 0.5, t0 + 0.5 + Chunk);

		token.callbackIn(0.5);
		// Disabling before the due time drops the callback.
		token.disableAnyCallbacks();
		runTo(synth, now(synth) + 1.5);
		Assert.Equal(2, fired.Count);

		double t1 = now(synth);
		token.resumeCallbacks(synth.getPlayHead(), 0.25); // the stored 0.5 plus 0.25, from now
		runTo(synth, t1 + 1.5);
		Assert.Equal(3, fired.Count);
		Assert.InRange(fired[2], t1 + 0.75, t1 + 0.75 + Chunk);

		token.resumeCallbacks(synth.getPlayHead(), 0.25); // nothing stored after firing
		runTo(synth, now(synth) + 1.5);
		Assert.Equal(3, fired.Count);

		// A callback may re-arm its own token.
		int ticks = 0;
		CallbackSequencer<FMSynth>.Token tick = cbs.createCallbackToken((t, p) => { ticks++; t.callbackIn(1.0); });
		tick.callbackIn(1.0);
		// Each tick re-arms one beat after it fires, so by 4.2 beats past the start four ticks
		// have come, even with a Chunk of lateness per tick.
		runTo(synth, now(synth) + 4.2);
		Assert.Equal(4, ticks);
	}

	[Fact]
	public void StoppedMusicPieceGeneratesNoMoreNotesAfterTheDelay()
	{
		SequencerSystem<FMSynth> sys = new SequencerSystem<FMSynth>();
		SoundPrefabs.Metronome buf = new SoundPrefabs.Metronome(sys.synth);
		buf.initializeWithVoices(2);
		RandomSequenceList rsl = new RandomSequenceList();
		// Four 1-beat steps with weight 1, so notes are due every beat.
		rsl.addTimeSequence(new TimeSequence(new[] { 1.0, 1.0, 1.0, 1.0 }, 0.0, 1f));
		MusicPiece<FMSynth> piece = new MusicPiece<FMSynth>(sys.sequencer, sys.callbackSequencer, sys.synth);
		List<double> generated = new List<double>();
		piece.createAndAddInstrument(buf, rsl, p =>
		{
			generated.Add(p.preciseTiming);
			return new[] { new Sequencer<FMSynth>.NoteInfo(440f, 0f, 0.5f) };
		});

		Assert.False(piece.isCurrentlyPlaying());
		piece.playPiece(0.0);
		Assert.True(piece.isCurrentlyPlaying());
		// The pattern starts with a 1-beat step: the first notes come after it.
		runTo(sys.synth, 1.5);
		Assert.Single(generated);
		Assert.InRange(generated[0], 1.0, 1.0 + Chunk);
		piece.playPiece(0.0); // already playing: not re-armed
		runTo(sys.synth, 1.9);
		Assert.Single(generated);

		runTo(sys.synth, 2.5);
		Assert.Equal(2, generated.Count);
		piece.stopPiece(0.75);
		Assert.False(piece.isCurrentlyPlaying());
		runTo(sys.synth, 10);
		Assert.Equal(3, generated.Count); // the note at beat 3 comes before the stop at 3.25
		Assert.True(generated[2] < now(sys.synth) && generated[2] < 3.25);

		// Played again before a stop is due: the stop is dropped and the notes go on.
		piece.playPiece(0.0);
		piece.stopPiece(1.0);
		piece.playPiece(0.0);
		int before = generated.Count;
		runTo(sys.synth, now(sys.synth) + 12);
		Assert.True(piece.isCurrentlyPlaying());
		// Twelve beats at one note a beat leave room for the six or more notes expected.
		Assert.True(generated.Count >= before + 6);
	}

	[Fact]
	public void RandomSequenceListBanksStepsAndChances()
	{
		PlayHead ph = new PlayHead();
		List<string> logs = new List<string>();
		Application.LogCallback listen = (c, st, ty) => logs.Add(c);
		Application.logMessageReceived += listen;
		try
		{
			RandomSequenceList rsl = new RandomSequenceList();
			Assert.False(rsl.isStartAndNotZero(ph));
			Assert.Equal(1.0, rsl.getNextMoment(ph));
			// An empty list warns twice and falls back to a 1-beat step.
			Assert.Equal(2, logs.FindAll(l => l.StartsWith("Warning")).Count);

			rsl.addTimeSequence(new TimeSequence(new[] { 0.25 }, 0.0, 1f));
			for (int i = 0; i < 5; i++) Assert.Equal(0.25, rsl.getNextMoment(ph));
			rsl.switchToBank(1);
			Assert.Equal(1.0, rsl.getNextMoment(ph));
			// The empty bank 1 falls back to 1 beat with one more warning; switching banks keeps
			// each bank's own patterns.
			Assert.Equal(3, logs.FindAll(l => l.StartsWith("Warning")).Count);
			rsl.addTimeSequence(new TimeSequence(new[] { 0.75 }, 0.0, 1f));
			for (int i = 0; i < 5; i++) Assert.Equal(0.75, rsl.getNextMoment(ph));
			rsl.switchToBank(0);
			for (int i = 0; i < 5; i++) Assert.Equal(0.25, rsl.getNextMoment(ph));
		}
		finally
		{
			// The log listener is removed even if an assertion fails, so it does not collect
			// messages after this block.
			Application.logMessageReceived -= listen;
		}

		// A zero final step waits the pattern length (raised to the minimum of 4).
		RandomSequenceList zero = new RandomSequenceList();
		zero.addTimeSequence(new TimeSequence(new[] { 1.0, 0.5, 0.0 }, 0.0, 1f, 4));
		// Steps 1 and 0.5 come first, then the zero step is replaced by 4, then the pattern
		// restarts at 1.
		Assert.Equal(new[] { 1.0, 0.5, 4.0, 1.0 },
			new[] { zero.getNextMoment(ph), zero.getNextMoment(ph), zero.getNextMoment(ph), zero.getNextMoment(ph) });

		// Only a new pattern's first step waits for the next bar.
		PlayHead later = new PlayHead();
		later.advance(22050);
		RandomSequenceList bar = new RandomSequenceList();
		bar.addTimeSequence(new TimeSequence(new[] { 1.0, 0.5 }, 0.0, 1f));
		Assert.Equal(4.0, bar.getNextMoment(later), 9);
		Assert.Equal(0.5, bar.getNextMoment(later), 9);

		RandomSequenceList never = new RandomSequenceList();
		never.addTimeSequence(new TimeSequence(new[] { 0.25 }, 0.0, 0f));
		never.addTimeSequence(new TimeSequence(new[] { 0.75 }, 0.0, 1f));
		// A weight of 0 is never drawn in 200 tries.
		for (int i = 0; i < 200; i++) Assert.Equal(0.75, never.getNextMoment(ph));

		// Weights 1 and 3 are normalised to 0.25 and 0.75.
		RandomSequenceList weighted = new RandomSequenceList();
		weighted.addTimeSequences(new[] { new TimeSequence(new[] { 0.25 }, 0.0, 1f), new TimeSequence(new[] { 0.75 }, 0.0, 3f) });
		int heavy = 0;
		for (int i = 0; i < 400; i++) if (weighted.getNextMoment(ph) == 0.75) heavy++;
		// The expected count is 0.75 · 400 = 300; the range 240 to 360 allows for chance.
		Assert.InRange(heavy, 240, 360);

		// A preferred follow-up with preferability 1 always comes next.
		TimeSequence follow = new TimeSequence(new[] { 0.5 }, 0.0, 0f);
		RandomSequenceList chain = new RandomSequenceList();
		// The follow-up has weight 0 yet comes after every 0.25 step, by preference alone.
		chain.addTimeSequence(new TimeSequence(new[] { 0.25 }, 0.0, 1f, 0, follow, 1f));
		for (int i = 0; i < 6; i++) Assert.Equal(i % 2 == 0 ? 0.25 : 0.5, chain.getNextMoment(ph));
	}
}
