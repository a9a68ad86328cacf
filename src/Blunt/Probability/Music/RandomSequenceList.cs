/*
 * Plays rhythm patterns picked at random from numbered banks, handing out one pattern value at a
 * time. switchToBank and the add methods rebuild normalized weights for the selected bank.
 * chooseSequence either follows the current pattern's preferredNext or makes a weighted pick.
 * getNextMoment picks a new pattern, aligned to its quantization, whenever the current one is
 * missing or used up.
 */
using System;
using System.Collections.Generic;
using Blunt.Synthesis;
using UnityEngine;

namespace Blunt.Probability.Music
{

public class RandomSequenceList
{
	List<PatternDescriptor> pieces;

	private struct PatternDescriptor
	{
		public TimeSequence rhythm;
		public int where;
		public double when;

		public PatternDescriptor(TimeSequence s) {
			rhythm = s;
			where = 0;
			when = 0;
		}

		public void reset() { where = 0; }
	}

	PatternDescriptor current;
	double offset = 0;

	Dictionary<int, List<PatternDescriptor>> banks = new Dictionary<int, List<PatternDescriptor>>();

	CResizableContainer<float> chances = new CResizableContainer<float>();
	Utils.CheapRandom dice = new Utils.CheapRandom(0);

	public RandomSequenceList() {
		switchToBank(0);
	}

	/// <summary>
	/// The current pattern is reset first. Its preferredNext is taken when preferability beats the
	/// random roll; otherwise the weights in chances pick a bank entry. Entries are structs, so
	/// current is a copy whose index starts at zero.
	/// </summary>
	public void chooseSequence(PlayHead p, double addedOffset = 0.0) {
		if (current.rhythm != null) {
			current.reset();
			if (current.rhythm.preferredNext != null) {
				float f = dice.random01();

				if (current.rhythm.preferability > f) {
					current = new PatternDescriptor(current.rhythm.preferredNext);
					current.when = p.preciseTiming + addedOffset;
					return;
				}
			}
		}

		current = pieces[dice.chooseFromChances(chances.getData ())];
		current.when = p.preciseTiming + addedOffset;
	}

	public void switchToBank(int bankNumber) {
		if (!banks.ContainsKey(bankNumber))
			banks.Add(bankNumber, new List<PatternDescriptor>());
		pieces = banks[bankNumber];
		updateChances();
	}

	/// <summary>
	/// Each weight is a pattern's chance divided by the bank total; chances 1 and 3 become 0.25 and
	/// 0.75.
	/// </summary>
	void updateChances() {
		chances.resize(pieces.Count);
		float[] array = chances.getData();
		float sum = 0;

		for (int i = 0; i < pieces.Count; ++i) {
			array[i] = pieces[i].rhythm.chance;
			sum += pieces[i].rhythm.chance;
		}

		sum = 1.0f / sum;
		for (int i = 0; i < pieces.Count; ++i) array[i] *= sum;
	}

	public void resetSequencer() {
		current.where = 0;
		current.rhythm = null;
	}

	public void addTimeSequence(TimeSequence s) {
		if (s == null) return;
        pieces.Add(new PatternDescriptor(s));
        updateChances();
	}

	public void addTimeSequences(TimeSequence[] s) {
		if (s == null) return;
        foreach (var t in s) pieces.Add(new PatternDescriptor(t));
        updateChances();
	}

    public bool isStartAndNotZero(PlayHead p) {
        if (pieces.Count == 0) {
			Debug.Log("Warning! Empty randomized sequence is being peeked.");
			return false;
		}
        if (current.rhythm == null) {
			chooseSequence(p);
            offset = p.getDistanceToNextBar(0, 0, 0, (float)current.rhythm.quantization.beats).beats;
		}

        if (current.where == 0 && current.rhythm.sequence[0] != 0.0) {
            return true;
        }

        return false;
    }

    public double getNextMoment(PlayHead p) {
        if (pieces.Count == 0) {
			Debug.Log("Warning! Empty randomized sequence is being sequenced.");
			return 1.0;
		}

		if (current.rhythm == null || current.where == current.rhythm.sequence.Length) {
			chooseSequence(p);

            offset = PlayHead.getDistanceToNextBar(p.preciseTiming,0, 0, 0, (float)current.rhythm.quantization.beats).beats;
		}

		// With an offset of 3 and a sequence {1, 1, 2}, successive calls return 4, 1 and 2, and
		// then a new pattern is picked.
		double result = offset + current.rhythm.sequence[current.where];

		current.where ++;

		// A final zero with no offset would give no time at all, so the whole pattern length is
		// returned instead.
		if (result == 0.0 && current.where == current.rhythm.sequence.Length) {
			result += current.rhythm.length;
		}
		offset = 0.0;

		return result;
	}
}

}
