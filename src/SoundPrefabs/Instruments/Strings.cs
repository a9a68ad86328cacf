/*
 * Strings voices each get five operators: a random-offset modulator with volume set to 90 degrees
 * in radians, two slow-attack operators at the default relation and at 2.005, a modulator at
 * volume .2 with a 10000 release, and a final operator at 0.497 mixed at one third.
 */
using UnityEngine;
using Blunt.Probability.Music;
using Blunt.Utils;
using Blunt.Synthesis;

namespace SoundPrefabs.Instruments {
	class Strings : SoundPrefab {

		public Strings(FMSynth s) : base(s) {
		}

		public override void initializeWithVoices(int voices) {

			initialize(voices, synth => {
				FMSynth.Voice.Operator mod;

				mod = synth.createAndAddRandomOffset();
				mod.volume = 90 * XMath.DEG_TO_RAD;
				mod.isModulator = true;
				
				mod = synth.createAndAddOperator();
				mod.envelope.setADSR(1500, 3000, -12, 1000);
				
				mod = synth.createAndAddOperator();
				mod.envelope.setADSR(1500, 3000, -12, 1000);
				mod.pitchRelation = 2.005f;
				mod.mix = .5f;
				
				mod = synth.createAndAddOperator();
				mod.isModulator = true;
				mod.volume = .2f;
				mod.envelope.setADSR(1500, 1000, -12, 10000);
				
				mod = synth.createAndAddOperator();
				mod.envelope.setADSR(1500, 3000, -12, 1000);
				mod.pitchRelation = 0.497f;
				mod.mix = (1f / 3f);
			});
		}
	}
}
