/*
 * Defines five instrument presets on top of SoundPrefab. Each class forwards its FMSynth to the
 * base constructor and overrides only initializeWithVoices. That override passes initialize a
 * per-voice lambda, which builds the voice's operator chain with createAndAddOperator and
 * createAndAddFilter and then sets envelopes, pitch ratios, volumes and mixes. None of the classes
 * keeps any state of its own, so the sound is fixed once initialization has run.
 */
using UnityEngine;
using Blunt.Synthesis;
using SoundPrefabs;

namespace SoundPrefabs.Instruments
{
	class HiHat : SoundPrefab
	{
		public HiHat (FMSynth s) : base(s) { }
		
		public override void initializeWithVoices(int voices) {	
			initialize (voices, (voice) => {
				//Hi-Hat part									
				var op1 = voice.createAndAddOperator();								
				op1.kind = FMSynth.Voice.Operator.Kind.Noise;	
				// setADSR is called with attack, decay, sustain and release in that order. With
				// zero attack and a 50 decay down to -96, the noise makes only a short tick.
				op1.envelope.setADSR(0, 50, -96, 10);			
				
				// op1 is reused to hold the band-pass filter at 4000 with 0.5; the noise operator
				// needs no more settings after this point.
				op1 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.BP, 4000, 0.5f);
			});
		}
	}
	
	class LFOChords : SoundPrefab
	{
		public LFOChords (FMSynth s) : base(s) { }
		
		public override void initializeWithVoices(int voices) {	
			initialize (voices, (voice) => {								
				
				var op1 = voice.createAndAddOperator();								
				// The sustain stays at 0 and the release is very long, so this modulator keeps its
				// level for the whole note.
				op1.envelope.setADSR(0, 0, 0, 100000f);
				op1.isModulator = true;
				op1.volume = 0.3f;
				
				var carrier = voice.createAndAddOperator();								
				// The carrier decays over 1000 to -64, so the chord fades while the slow
				// modulation below still runs.
				carrier.envelope.setADSR(0, 1000, -64, 1000);
				carrier.kind = FMSynth.Voice.Operator.Kind.Sine;
				carrier.op = FMSynth.Voice.Operator.Operation.Additive;
				carrier.volume = 1f;
				
				var lfo = voice.createAndAddOperator();
				lfo.envelope.setADSR(1000, 0, 0, 10000);
				lfo.isModulator = true;
				lfo.isFixed = true;
				// isFixed and omega tie this modulator to twice the tempo frequency rather than to
				// the played note, so the wobble follows the beat at any pitch.
				lfo.omega = EnvironmentTuning.bpmFreq * 2;
				lfo.volume = 4f;
				lfo.phaseOffset = Mathf.PI * 1.5f;
				
				// This low-pass at 50 with 5 sits last in the chain, after the tempo-driven
				// modulator above.
				var op2 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 50, 5);
			});
		}
	}
	
	class FMBass : SoundPrefab
	{
		public FMBass (FMSynth s) : base(s) { }
		
		public override void initializeWithVoices(int voices) {	
			initialize (voices, (voice) => {								
				
				var o1 = voice.createAndAddOperator();								
				o1.envelope.setADSR(0, 0, 0, 100000f);
				o1.isModulator = true;
				// The two modulators use ratios 0.75 and 1.001. The second sits just off unison,
				// so it beats slowly against the note.
				o1.pitchRelation = 0.75f;
				o1.volume = 0.1f;

				var op2 = voice.createAndAddOperator();
				op2.envelope.setADSR(0, 0, 0, 100000f);
				op2.isModulator = true;
				op2.pitchRelation = 1.001f;
				op2.volume = 0.25f;
				op2.mix = 0.9f;
				
				var op3 = voice.createAndAddOperator();
				op3.envelope.setADSR(20, 3500, -64, 100);
				op3.kind = FMSynth.Voice.Operator.Kind.Sine;
				op3.op = FMSynth.Voice.Operator.Operation.Additive;
				op3.volume = 1f;
				
				var sub = voice.createAndAddRandomOffset();
				sub.volume = 0.2f;
				sub.isModulator = true;
				
				var op9 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 90, 3);
				op9.mix = 0.7f;
				op9.modulationDepth = 0.7f;
				// The filter envelope has an 8000 attack, so at modulationDepth 0.7 the cutoff
				// keeps moving long after the 20-attack carrier has started.
				op9.envelope.setADSR(8000, 5000, -24, 100000f);
			});
		}
	}
	
	class Metallophone : SoundPrefab
	{
		public Metallophone (FMSynth s) : base(s) { }
		
		public override void initializeWithVoices(int voices) {	
			initialize (voices, (voice) => {							
				
				var root = voice.createAndAddOperator();
				root.isModulator = true;
				root.pitchRelation = 1;
				root.envelope.setADSR(100, 0, 0, 100000f);
				root.volume = 0.01f;
				
				var o1 = voice.createAndAddOperator();
				o1.envelope.setADSR(1, 900, -24, 3000);
				// The ratios 9975/10000 = 0.9975 and 20025/10000 = 2.0025 detune the two partials
				// slightly below 1 and above 2, for a beating metallic tone.
				o1.pitchRelation = 9975f / 10000f;
										
				var o2 = voice.createAndAddOperator();
				o2.envelope.setADSR(1, 900, -24, 3000);
				o2.pitchRelation = 20025f / 10000f;
				o2.mix = 0.5f;
				
				var fifth = voice.createAndAddOperator();
				fifth.envelope.setADSR(0, 0, 0, 5000);
				fifth.op = FMSynth.Voice.Operator.Operation.Multiplicative;
				fifth.mix = 0.01f;
				fifth.isFixed = true;
				fifth.pitchRelation = 2;
				// With isFixed set, omega comes from the fixed pitch D at 5 and not from the note,
				// and it mixes in at only 0.01 through Multiplicative.
				fifth.omega = EnvironmentTuning.radiansFromComposite (EnvironmentTuning.Pitch.D, 5, 0);
				
			});
		}
	}
	
	
	/// <summary>
	/// Same chain as Metallophone, except root volume is 0.15 instead of 0.01, the partials release
	/// over 2000 instead of 3000, and the fifth mixes at 0.05 instead of 0.01. It adds an enveloped
	/// low-pass at 3000 on top.
	/// </summary>
	class RewardPiece : SoundPrefab
	{
		public RewardPiece (FMSynth s) : base(s) { }
		
		public override void initializeWithVoices(int voices) {	
			initialize (voices, (voice) => {							
				
				var root = voice.createAndAddOperator();
				root.isModulator = true;
				root.pitchRelation = 1;
				root.envelope.setADSR(100, 0, 0, 100000f);
				root.volume = 0.15f;
				
				var o1 = voice.createAndAddOperator();
				o1.envelope.setADSR(1, 900, -24, 2000);
				o1.pitchRelation = 9975f / 10000f;
										
				var o2 = voice.createAndAddOperator();
				o2.envelope.setADSR(1, 900, -24, 2000);
				o2.pitchRelation = 20025f / 10000f;
				o2.mix = 0.5f;
				
				var fifth = voice.createAndAddOperator();
				fifth.envelope.setADSR(0, 0, 0, 5000);
				fifth.op = FMSynth.Voice.Operator.Operation.Multiplicative;
				fifth.mix = 0.05f;
				fifth.isFixed = true;
				fifth.pitchRelation = 2;
				fifth.omega = EnvironmentTuning.radiansFromComposite (EnvironmentTuning.Pitch.D, 5, 0);
				
				var filter = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 3000, 4);
				filter.modulationDepth = 0.7f;
				filter.envelope.setADSR(5000, 500, -6, 10000);
			});
		}
	}
	
}
