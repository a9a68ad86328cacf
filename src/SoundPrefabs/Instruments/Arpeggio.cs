/*
 * Arpeggio voices each get three FM operators: a quiet modulator (volume .1) at pitch relation 4,
 * an operator with a 1 ms-style fast attack at the default relation, and a half-mix operator at
 * relation 2.
 */
using UnityEngine;
using Blunt.Probability.Music;
using Blunt.Utils;
using Blunt.Synthesis;

namespace SoundPrefabs.Instruments {
	class Arpeggio : SoundPrefab {
		
		
		public Arpeggio(FMSynth s) : base(s) {
		}

		public override void initializeWithVoices(int voices) {

			initialize(voices, synth => {
				FMSynth.Voice.Operator car;
				
				car = synth.createAndAddOperator();
				car.envelope.setADSR(500, 0, 0, 100);			
				car.isModulator = true;
				car.volume= .1f;
				car.pitchRelation = 4;
				
				car = synth.createAndAddOperator();
				car.envelope.setADSR(1, 100, -6, 50);
				
				car = synth.createAndAddOperator();
				car.envelope.setADSR(100, 100, -6, 50);
				car.mix = .5f;
				car.pitchRelation = 2;


				});
		}
	}
}
