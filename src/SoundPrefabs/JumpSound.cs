/*
 * Five sound presets, each overriding initializeWithVoices to hand initialize a lambda that builds
 * one voice's operator chain. Inside each lambda the local o is reassigned to every newly created
 * operator, so each run of settings applies to the operator created just before it. The presets
 * differ only in operator kinds, envelope arguments, levels, and whether a fixed pitch of A in
 * octave 3 is set.
 */
using UnityEngine;

namespace SoundPrefabs {
	using Blunt.Synthesis;

	class JumpSound : SoundPrefab {
		public JumpSound(FMSynth s) : base(s) {;}
		public override void initializeWithVoices(int voices) {
			initialize(voices, (voice) => {
				FMSynth.Voice.Operator o;
				// noise source
				o = voice.createAndAddOperator();
				o.kind = FMSynth.Voice.Operator.Kind.Noise;
				o.envelope.setADSR(10,100,-96,100);
				// random offset modulator
				o = voice.createAndAddRandomOffset();
				o.isModulator=true;
				o.volume = 0.3f;
				// lowpass filter with its cutoff/q modulated by the random offset modulator
				o = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP,80,5);
				o.modulationDepth = 0.33f;
				o.envelope.setADSR(250,5000,-24,1000);
			});
		}
	}

	class AbruptAbility : SoundPrefab {
		public AbruptAbility(FMSynth s) : base(s) {;}
		public override void initializeWithVoices(int numVoices) {
			initialize(numVoices, (voice) => {
				FMSynth.Voice.Operator o;
				
				o = voice.createAndAddOperator();
				o.volume = 0.3f;
				// This envelope (0, 0, 0, release 100000) matches RisingAbility's. The two presets
				// differ only in the carrier and filter envelopes.
				o.envelope.setADSR(0,0,0,100000);
				o.isModulator = true;
				o = voice.createAndAddOperator();
				// The short attack of 5, against RisingAbility's 1500, makes this carrier start at
				// once.
				o.envelope.setADSR(5,500,-96,500);				
				o = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP,100,2);
				o.mix = 0.3f;
				o.modulationDepth = 0.5f;
				o.envelope.setADSR(1000,1000,-12,2000);
				voice.setPitch((float)EnvironmentTuning.noteFromComposite((EnvironmentTuning.Pitch.A),3));
			});
		}
	}
	
	class RisingAbility : SoundPrefab {
		public RisingAbility(FMSynth s) : base(s) {;}
		public override void initializeWithVoices(int voices) {
			initialize(voices, (voice) => {
				FMSynth.Voice.Operator o;
				
				o = voice.createAndAddOperator();
				o.volume = 0.3f;
				o.envelope.setADSR(0,0,0,100000);
				o.isModulator = true;
				o = voice.createAndAddOperator();
				// An attack of 1500 followed by a short decay to -96 lets the tone swell in and
				// then drop away.
				o.envelope.setADSR(1500,10,-96,100);				
				o = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP,100,2);
				o.mix = 0.3f;
				o.modulationDepth = 0.5f;
				// The filter attack of 3000 outlasts the carrier's 1500.
				o.envelope.setADSR(3000,1000,-12,100);
				voice.setPitch((float)EnvironmentTuning.noteFromComposite((EnvironmentTuning.Pitch.A),3));
			});
		}
	}

	class MenuButton : SoundPrefab {
		public MenuButton(FMSynth s) : base(s) {;}
		public override void initializeWithVoices(int voices) {
			initialize(voices, (voice) => {
				FMSynth.Voice.Operator o;
				
				o = voice.createAndAddOperator();
				o.isModulator = true;
				// Set to 0.75 here; the other presets leave pitchRelation unset.
				o.pitchRelation = 0.75f;
				o.volume = 0.3f;
				o = voice.createAndAddOperator();
				o.envelope.setADSR(1,5,-96,5);				
				o = voice.createAndAddOperator();
				o.kind =FMSynth.Voice.Operator.Kind.Noise;
				// This noise layer decays over 20, longer than the tone's 5, and is mixed at half.
				o.envelope.setADSR(1,20,-95,5);		
				o.mix = 0.5f;
				o = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP,80,5);
				o.mix = 0.99f;
				
				voice.setPitch((float)EnvironmentTuning.noteFromComposite((EnvironmentTuning.Pitch.A),3));
			});
		}
	}
	
	class SimpleButtonClick : SoundPrefab {
		public SimpleButtonClick(FMSynth s) : base(s) {;}
		public override void initializeWithVoices(int voices) {
			initialize(voices, (voice) => {
				FMSynth.Voice.Operator o;
				
				o = voice.createAndAddOperator();
				o.kind =FMSynth.Voice.Operator.Kind.Noise;
				o.envelope.setADSR(0,1000,-96,10);		
				o = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP,200,5);
				// A negative depth of -4, unlike the positive depths elsewhere in these presets.
				o.modulationDepth = -4;
				o.envelope.setADSR(100,0,0,10000);
			});
		}
	}

}
