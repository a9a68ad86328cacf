/*
 * A Shepard-style tone built from tones pairs of modulator and carrier operators on overtones 1 to
 * tones, plus a second voice buffer for a fixed-pitch drone. setProgress computes a volume and
 * angular rate for each pair operator into a new ToneData array and swaps it into tinfo. The
 * synth's sequencer callback then copies those values onto the current voice. Calls run
 * initializeWithVoices, play, any number of setProgress, then release; the constructor registers
 * with the synth and the finalizer removes the registration.
 */
using UnityEngine;

namespace SoundPrefabs
{
	using Blunt;
	using Blunt.Synthesis;

	public class ShepardTone : SoundPrefab, SynthSequenceCallback<FMSynth>
	{
		FMSynth.Voice currentVoice;
		FMSynth.Voice droneVoice;
		VoiceBuffer<FMSynth.Voice> drones;
		int tones = 0; // the number of tones in one sequence
		float power2Cap = 0; // pow 2 applied to the number of tones used as a maximum
		float scale; // the pitch scaling (2==octaves, 3==triads)
		float freq = 0; // the frequency of each tone change
		float pitch = 0; // the base pitch
		ToneData[] tinfo;
		
		public ShepardTone (FMSynth s, int nTones, float baseFrequency) : base(s) {
			s.addSequencer (this);
			tones = nTones;
			power2Cap = Mathf.Pow (2, tones);
			freq = baseFrequency;
			tinfo = new ToneData[tones*2];
			drones = new VoiceBuffer<FMSynth.Voice> (s);
		}
		
		~ShepardTone () {
			((FMSynth)hostSynth).removeSequencer(this);
		}
		
		public void onSequenceCallback (FMSynth s, PlayHead p) {
			// Reads currentVoice and tinfo once into locals so the whole loop uses one voice and
			// one array.
			FMSynth.Voice _v = currentVoice;
			if (_v != null) {
				ToneData[] _t = tinfo;
				int n=0;
				int t=0;
				// Only the first tones*2 operators, the pairs, are touched; the random offset,
				// fixed modulator and filter after them keep their settings.
				foreach(var o in _v.operators) {
					if (n < tones*2) {
						o.volume = _t[t].volume;
						o.omega = _t[t].omega;
						t++;
					}
					n++;				
				}
			}
		}
		
		public void play (float volume, float basePitch) {
			currentVoice = stealOldestVoice();
			droneVoice = drones.stealOldestVoice ();
			currentVoice.stop ();
			droneVoice.stop();
			pitch = basePitch;
			// Runs before play so tinfo already holds progress-0 values when the voice starts.
			setProgress (0);
			currentVoice.play (volume);
			droneVoice.play(volume);
		}
		
		public void release () {
			currentVoice.release ();
			droneVoice.release ();
			droneVoice = null;
			currentVoice = null;
		}
		
		public void setProgress(float progress) {
			if (currentVoice != null) {
				ToneData[] _t = new ToneData[tones*2];
				var factor = EnvironmentTuning.hzToRads;
				var n = 0;
				var t = 0;
				foreach (var o in currentVoice.operators) {
					if (n < tones*2) {
						// Example with tones 3, freq 1, progress 0.5, pitchRelation 2: sel = 3.5 %
						// 3 = 0.5, normVol = 0.167, volumeInvert = 0.25, volume = 0.25^10, near
						// zero. The raised cosine reaches 1 at sel = tones/2, so carriers fade out
						// at both ends of the wrap.
						var sel = (o.pitchRelation + progress * freq * tones) % tones;
						var normVol = sel / tones;
						if (o.isModulator == false) {
							var volumeInvert = (1-Mathf.Cos(normVol*Mathf.PI*2))*0.5f;
							_t[t].volume = Mathf.Pow (volumeInvert,10);
							
						} else {
							_t[t].volume = o.volume;
						}
						// Each unit of sel doubles the frequency, so operators climb in octaves as
						// progress rises and drop back when sel wraps to 0.
						var hz = Mathf.Pow (2, sel);
						_t[t].omega = hz * pitch*2*Mathf.PI*EnvironmentTuning.deltaT;
						t++;					
					}
					n++;
				}
				tinfo = _t;
			}
			
		}
		
		public override void initializeWithVoices (int voices) {
			int overtone = 1;
			initialize(voices, (voice) => {
				FMSynth.Voice.Operator o;
				for (int i=0;i<tones;i++) {
					o = voice.createAndAddOperator ();
					o.pitchRelation = overtone;
					o.isModulator = true;
					o.volume = 0.5f;
					o.envelope.setADSR(0,0,0,10000);
					o = voice.createAndAddOperator();
					o.pitchRelation = overtone;
					// Carrier mix runs 1, 1/2, 1/3 and so on for higher overtones.
					o.mix = 1.0f / (1+i);
					o.envelope.setADSR(1000,1,0,1000);
					overtone++;
				}
				o = voice.createAndAddRandomOffset();
				o.isModulator = true;
				o = voice.createAndAddOperator();
				o.isFixed = true;
				o.isModulator = true;
				o.omega = EnvironmentTuning.hzToRads * freq * 0.33f;
				o.envelope.setADSR(100,0,0,10000);
				o = voice.createAndAddFilter (FMSynth.Voice.Operator.FilterTypes.LP,100,5);
				o.mix = 0.6f;
				voice.setPitch(EnvironmentTuning.A4);
			});
			drones.initialize(voices, (voice) => {
				var op = voice.createAndAddOperator();
				op.isFixed = true;
				op.omega = 0.5f * EnvironmentTuning.radiansFromComposite((EnvironmentTuning.Pitch.C), 2,0);
				op.volume = MathExt.dbToFraction(-9);
				op.isModulator = true;
				op.envelope.setADSR(10,0,0,1000);
				
				op = voice.createAndAddOperator();
				op.isFixed = true;
				op.omega = EnvironmentTuning.radiansFromComposite((EnvironmentTuning.Pitch.C), 2,0);
				op.envelope.setADSR(100,0,0,1000);
				op = voice.createAndAddOperator();
				op.isFixed = true;
				op.omega = EnvironmentTuning.hzToRads * 1;
				op.isModulator = true;
				op.envelope.setADSR(4000,0,0,500);
				op = voice.createAndAddOperator();
				op.isFixed = true;
				op.omega = EnvironmentTuning.hzToRads * 0.25f;
				op.phaseOffset = Mathf.PI/2;
				op.op = FMSynth.Voice.Operator.Operation.Multiplicative;
				op.envelope.setADSR(800,0,0,10000);
				op.volume = 0.5f;
				voice.setPitch(EnvironmentTuning.A4);
				
				op = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.HP, 50, 1);
			});
		}
		private struct ToneData {
			public float volume;
			public float omega;
		}
		
	}

}
