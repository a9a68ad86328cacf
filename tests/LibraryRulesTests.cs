using System;
using System.Collections.Generic;
using Blunt;
using Blunt.ImageSignalTransforms;
using Blunt.Utils;
using Mono.Simd;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class LibraryRulesTests
{
	[Fact]
	public void GameStatePausesOnceResumesAndRaisesItsEvents()
	{
		Support.load();
		GameState gs = GameState.instance();
		int paused = 0, resumed = 0, airborne = 0;
		gs.onGamePaused += () => paused++;
		gs.onGameResumed += () => resumed++;
		gs.onAirborne += () => airborne++;

		// pauseGame keeps the timeScale it finds, 0.8, and sets pausedTimeScale; resuming restores
		// 0.8 even though the scale was changed to 0.5 while paused.
		Time.timeScale = 0.8f;
		gs.pausedTimeScale = 0.25f;
		gs.pauseGame();
		Assert.Equal(0.25f, Time.timeScale);
		Time.timeScale = 0.5f;
		gs.pauseGame(); // already paused: the saved scale stays 0.8
		Assert.Equal(0.5f, Time.timeScale);
		Assert.Equal(1, paused);
		gs.resumeGame();
		Assert.Equal(0.8f, Time.timeScale);
		// The game is no longer paused, so this second resume raises nothing and resumed stays 1.
		gs.resumeGame();
		Assert.Equal(1, resumed);

		gs.pauseGame();
		gs.onGameStart(); // a start while paused resumes the game
		Assert.Equal(GameState.State.Ingame, gs.currentGameState);
		Assert.Equal(0.8f, Time.timeScale);
		gs.onGameEnd();
		Assert.Equal(GameState.State.Highscore, gs.currentGameState);

		// Raising onJump is expected to reach the onAirborne handler exactly once.
		GameState.signal(gs.onJump);
		Assert.Equal(1, airborne);
		// A value that is not a delegate goes through signal without throwing or raising anything.
		GameState.signal("not an event");
		GameState.signal(gs.onDeath); // null: not invoked
		Assert.Equal(1, airborne);

		// Made on demand, with no player: it loads, raising onGameLoad, and updates.
		Engine.Unload();
		GameState made = GameState.instance();
		int loads = 0, updates = 0;
		made.onGameLoad += () => loads++;
		made.onUpdate += () => updates++;
		// A tenth of a second runs several frames; load must fire once, while update fires on each
		// frame.
		Engine.RunFor(0.1f);
		Assert.Equal(1, loads);
		Assert.True(updates > 0);
	}

	[Fact]
	public void HighScoreKeepsTheFiveBestInDescendingOrderAndWipes()
	{
		CHighScore.wipeHighscore();
		// There are seven scores for five slots, so 10 and 20 drop out and the rest come back
		// highest first, each with its own name.
		int[] scores = { 10, 50, 30, 70, 20, 60, 40 };
		foreach (int s in scores) CHighScore.submitScore(new CHighScore.PlayerEntry("p" + s, s));

		CHighScore.PlayerEntry[] best = CHighScore.getScores();
		Assert.Equal(new[] { 70, 60, 50, 40, 30 }, Array.ConvertAll(best, e => e.score));
		Assert.Equal(new[] { "p70", "p60", "p50", "p40", "p30" }, Array.ConvertAll(best, e => e.playerName));

		// After a wipe, every returned entry has an empty name and a score of 0.
		CHighScore.wipeHighscore();
		foreach (CHighScore.PlayerEntry e in CHighScore.getScores())
		{
			Assert.Equal(string.Empty, e.playerName);
			Assert.Equal(0, e.score);
		}
	}

	[Fact]
	public void QueuesAndResizableContainerFollowTheirRules()
	{
		// An empty queue returns null from front, back and pop instead of throwing.
		CQueue<string> q = new CQueue<string>();
		Assert.Null(q.front());
		Assert.Null(q.back());
		Assert.Null(q.pop());
		q.push("a"); q.push("b"); q.push("c");
		Assert.Equal("a", q.front());
		// Removing the newest item moves back to the item before it: after c goes, back is b, and
		// after b goes, back is a.
		q.remove("c");
		Assert.Equal("b", q.back());
		q.remove("b");
		Assert.Equal("a", q.back());
		q.push("d");
		q.remove("a"); // not the newest: back stays
		Assert.Equal("d", q.back());
		// Removing the only item left makes back null.
		q.remove("d");
		Assert.Null(q.back());
		q.push("e"); q.push("f");
		Assert.Equal("e", q.pop());
		Assert.Equal("f", q.pop());
		Assert.Null(q.back()); // popped empty
		q.push("g");
		q.clear();
		Assert.Null(q.back());
		Assert.Empty(q);

		// newest keeps the last pushed value through pops until clear resets it to 0; unlike
		// CQueue, pop on an empty CFrontQueue throws InvalidOperationException.
		CFrontQueue<int> fq = new CFrontQueue<int>();
		fq.push(1); fq.push(2); fq.push(3);
		Assert.Equal(3, fq.newest());
		Assert.Equal(1, fq.pop());
		Assert.Equal(2, fq.pop());
		Assert.Equal(3, fq.newest());
		fq.clear();
		Assert.Equal(0, fq.newest());
		Assert.Throws<InvalidOperationException>(() => fq.pop());

		// resize reallocates only when the size changes, so 8 to 8 keeps the array and 8 to 4
		// replaces it.
		CResizableContainer<int> c = new CResizableContainer<int>();
		c.resize(8);
		int[] first = c.getData();
		c.resize(8);
		Assert.Same(first, c.getData());
		c.resize(4);
		Assert.NotSame(first, c.getData());
		Assert.Equal(4, c.getData().Length);
		int[] four = c.getData();
		// ensureSize grows the array only past maxSize and otherwise just sets the logical size: 2
		// keeps the 4-long array, 16 grows it, and 0 keeps all 16 with a size of 0.
		c.ensureSize(2);
		Assert.Same(four, c.getData());
		Assert.Equal(2, c.size());
		Assert.Equal(4, c.maxSize());
		c.ensureSize(16);
		Assert.Equal(16, c.getData().Length);
		int[] sixteen = c.getData();
		c.ensureSize(0);
		Assert.Same(sixteen, c.getData());
		Assert.Equal(0, c.size());
		Assert.Equal(16, c.maxSize());
	}

	[Fact]
	public void IteratorWalksTheLogicalSizeOfTheCurrentContainer()
	{
		CResizableContainer<float> c = new CResizableContainer<float>();
		c.resize(8);
		for (int i = 0; i < 8; i++) c[i] = i + 0.5f;
		// The eight values stay in the array, but the logical size becomes 3, so the iterator
		// reads only 0.5, 1.5 and 2.5.
		c.ensureSize(3);
		CResizableContainer<float> current = c;
		// The base takes a function, so each create reads whichever container current points to at
		// that moment.
		IndirectIterator.IBase b = new CRCIteratorBase<float>(() => current);

		IndirectIterator.Iterator it = b.create();
		Assert.Equal(3, it.size);
		List<double> read = new List<double>();
		while (it.advance()) read.Add(it.get<double>());
		Assert.Equal(new[] { 0.5, 1.5, 2.5 }, read);

		CResizableContainer<float> other = new CResizableContainer<float>();
		other.resize(1);
		other[0] = 7;
		// Repointing current affects only iterators created afterwards; the new one walks the
		// one-element container.
		current = other;
		it = b.create();
		Assert.True(it.advance());
		Assert.Equal(7.0, it.get<double>());
		Assert.False(it.advance());
	}

	[Fact]
	public void MultiKeyDictionaryIndexerAddsButContainsKeyDoesNot()
	{
		MultiKeyDictionary<string, int, string> d = new MultiKeyDictionary<string, int, string>();
		Assert.False(d.ContainsKey("x", 1));
		Assert.Empty(d);
		// Reading a missing outer key creates and stores an empty inner dictionary, taking the
		// count from 0 to 1, whereas ContainsKey above added nothing.
		Assert.Empty(d["a"]);
		Assert.Single(d);
		d["a"][1] = "one";
		Assert.True(d.ContainsKey("a", 1));
		Assert.False(d.ContainsKey("a", 2));
		Assert.Equal("one", d["a"][1]);
		Assert.Single(d);
	}

	[Fact]
	public void MathExtRules()
	{
		// AbsMax returns the argument with the larger magnitude and keeps its sign; AbsMaxAbs
		// gives the square of that magnitude, 3 squared being 9.
		Assert.Equal(-3f, MathExt.AbsMax(-3f, 2f));
		Assert.Equal(-3.0, MathExt.AbsMax(2.0, -3.0));
		Assert.Equal(9f, MathExt.AbsMaxAbs(-3f, 2f));
		Assert.Equal(9.0, MathExt.AbsMaxAbs(2.0, -3.0));

		// A power of two comes back unchanged (8 stays 8); anything else rounds up to the next one
		// (9 gives 16), and the long overload agrees.
		Assert.Equal(8, MathExt.nextPowTwoInclusive(8));
		Assert.Equal(16, MathExt.nextPowTwoInclusive(9));
		Assert.Equal(16L, MathExt.nextPowTwoInclusive(9L));

		// NaN and both infinities become 0, while finite values are clamped into 0..1.
		Assert.Equal(0f, MathExt.sanitize01(float.NaN));
		Assert.Equal(0f, MathExt.sanitize01(float.PositiveInfinity));
		Assert.Equal(0f, MathExt.sanitize01(float.NegativeInfinity));
		Assert.Equal(1f, MathExt.sanitize01(1.5f));
		Assert.Equal(0f, MathExt.sanitize01(-0.5f));
		Assert.Equal(0.3f, MathExt.sanitize01(0.3f));

		// 20·log10(0.5) = -6.0206 dB, and -6 dB back is 0.5012; the pair round-trips 0.25 to nine
		// places, and 0 gives negative infinity.
		Assert.Equal(-6.0206, MathExt.fractionToDB(0.5f), 3);
		Assert.Equal(0.5012, MathExt.dbToFraction(-6f), 3);
		Assert.Equal(0.25, MathExt.dbToFraction(MathExt.fractionToDB(0.25)), 9);
		Assert.True(float.IsNegativeInfinity(MathExt.fractionToDB(0f)));

		// 15 is clamped down to 10 and -1 up to 0, while 5 is left as it is.
		Assert.Equal(10.0, MathExt.confineTo(15.0, 0.0, 10.0));
		Assert.Equal(0.0, MathExt.confineTo(-1.0, 0.0, 10.0));
		Assert.Equal(5.0, MathExt.confineTo(5.0, 0.0, 10.0));
		Assert.Equal(8.0, MathExt.confineTo(5.0, 8.0, 2.0)); // min wins

		// exp maps 0..1 onto 20..20000 exponentially: 20·(20000/20)^0.5 = 20·31.62 = 632.456.
		// Inv.exp takes that back to 0.5, and Inv.linear gives (15-10)/(30-10) = 0.25.
		Assert.Equal(632.456, MathExt.UnityScale.exp(0.5, 20, 20000), 2);
		Assert.Equal(20f, MathExt.UnityScale.exp(0f, 20f, 20000f), 3);
		Assert.Equal(20000f, MathExt.UnityScale.exp(1f, 20f, 20000f), 0);
		Assert.Equal(0.5f, MathExt.UnityScale.Inv.exp(632.456f, 20f, 20000f), 4);
		Assert.Equal(0.25, MathExt.UnityScale.Inv.linear(15.0, 10.0, 30.0), 9);

		// The exponent mask keeps a float's power of two: 6 = 1.5 * 4.
		Assert.Equal(4f, (new Vector4f(6f) & SimdExt.vExponentMask).X);
	}

	[Fact]
	public void CheapRandomStaysInRangeRepeatsForASeedAndPicksByChance()
	{
		// Both generators share a seed and are drawn in the same order throughout, so twin
		// predicts every value of r; one extra call on either would break every later comparison.
		CheapRandom r = new CheapRandom(12345), twin = new CheapRandom(12345);
		// With seed 1, the first value is 16807 × 4.656613e-10, about 7.8e-6.
		Assert.Equal(16807 * 4.656613e-10f, new CheapRandom(1).random01(), 9);
		float lo = 1, hi = -1;
		for (int i = 0; i < 10000; i++)
		{
			float a = r.random01();
			Assert.Equal(twin.random01(), a);
			// random01 stays at or below 0.99999994, the largest float under 1; random11 stays in
			// -1..1 and over 10000 draws must pass ±0.9.
			Assert.InRange(a, 0f, 0.99999994f);
			float b = r.random11();
			Assert.Equal(twin.random11(), b);
			Assert.InRange(b, -1f, 1f);
			lo = Math.Min(lo, b);
			hi = Math.Max(hi, b);
		}
		Assert.True(lo < -0.9f && hi > 0.9f);

		// {0, 0.3, 0.2}: r below 0.3 gives 1, up to 0.5 gives 2, past them all falls back to 0.
		float[] chances = { 0f, 0.3f, 0.2f };
		int[] seen = new int[3];
		// Each call consumes exactly one random01, so twin's draw predicts the pick by walking the
		// cumulative chances.
		for (int i = 0; i < 2000; i++)
		{
			float x = twin.random01();
			int expected = x < 0.3f ? 1 : x < 0.5f ? 2 : 0;
			int got = r.chooseFromChances(chances);
			Assert.Equal(expected, got);
			seen[got]++;
		}
		Assert.All(seen, n => Assert.True(n > 0));

		// The weights {1, 3} are scaled by their total of 4: a draw below 0.25 picks 0 and any
		// other picks 1, so about 1500 of the 2000 picks are 1.
		float[] weights = { 1f, 3f };
		int ones = 0;
		for (int i = 0; i < 2000; i++)
		{
			int expected = twin.random01() * 4f < 1f ? 0 : 1;
			int got = r.chooseFromChancesUnnormalized(weights);
			Assert.Equal(expected, got);
			ones += got;
		}
		Assert.InRange(ones, 1300, 1700);

		// Both ends are included: 1000 draws over 3..6 must hit all four values.
		bool[] hit = new bool[4];
		for (int i = 0; i < 1000; i++)
		{
			int v = r.randomRange(3, 6);
			Assert.InRange(v, 3, 6);
			hit[v - 3] = true;
		}
		Assert.All(hit, h => Assert.True(h));

		// The action runs on the first fire only.
		int fired = 0;
		Once once = new Once(() => fired++);
		once.fire();
		once.fire();
		Assert.Equal(1, fired);
	}

	[Fact]
	public void ForwardFourierTransformIsUnscaledWithNegativeExponent()
	{
		// A cosine at bin 3 plus a sine at bin 5 over 16 samples. With no 1/n scaling, each has
		// magnitude n/2 = 8: the cosine as real 8 at bins 3 and 13, and the sine as imaginary -8
		// at bin 5 and +8 at bin 11, which is the sign a negative exponent gives.
		const int n = 16;
		ImageCoeffs1D d = new ImageCoeffs1D();
		d.bufferSize = n;
		double[] x = d.intensity.getData();
		for (int i = 0; i < n; i++)
			x[i] = Math.Cos(2 * Math.PI * 3 * i / n) + Math.Sin(2 * Math.PI * 5 * i / n);
		new FourierTransform1D().forward1D(d);
		double[] f = d.ftIntensity.getData();
		for (int k = 0; k < n; k++)
		{
			// The output is interleaved, with bin k's real part at 2k and its imaginary part at
			// 2k+1.
			double re = f[2 * k], im = f[2 * k + 1];
			double expRe = (k == 3 || k == 13) ? 8 : 0;
			double expIm = k == 5 ? -8 : k == 11 ? 8 : 0;
			Assert.Equal(expRe, re, 6);
			Assert.Equal(expIm, im, 6);
		}

		// forward3D transforms each channel in the same way; the constant blue channel puts its
		// full sum of 16 into bin 0.
		ColourImageCoeffs1D c = new ColourImageCoeffs1D();
		c.bufferSize = n;
		for (int i = 0; i < n; i++)
		{
			c.red.getData()[i] = Math.Cos(2 * Math.PI * 2 * i / n);
			c.green.getData()[i] = Math.Cos(2 * Math.PI * 6 * i / n);
			c.blue.getData()[i] = 1;
		}
		new FourierTransform1D().forward3D(c);
		Assert.Equal(8, c.ftRed.getData()[2 * 2], 6);
		Assert.Equal(8, c.ftGreen.getData()[2 * 6], 6);
		Assert.Equal(0, c.ftGreen.getData()[2 * 2], 6);
		Assert.Equal(16, c.ftBlue.getData()[0], 6);
		Assert.Equal(0, c.ftBlue.getData()[2 * 2], 6);
	}

	[Fact]
	public void PostPhysicsFollowsPrePhysicsOncePerFixedStep()
	{
		Support.load();
		GameState gs = GameState.instance();
		List<string> order = new List<string>();
		gs.onPrePhysics += () => order.Add("pre");
		gs.onPostPhysics += () => order.Add("post");

		// One second gives 49 or 50 steps, depending on where the last frame falls; each pre must
		// be followed directly by its own post.
		Engine.RunFor(1f);

		int steps = order.Count / 2;
		Assert.InRange(steps, 49, 50);
		Assert.Equal(0, order.Count % 2);
		for (int i = 0; i < order.Count; i += 2)
		{
			Assert.Equal("pre", order[i]);
			Assert.Equal("post", order[i + 1]);
		}
	}
}
