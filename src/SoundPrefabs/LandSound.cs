/*
 * Two landing-impact sounds build the same three-operator voice: a fixed noise source, a parameter
 * operator acting as modulator, and a lowpass filter. They differ in filter settings and decay
 * range. play steals the oldest voice and stops it. It then rewrites operator 0's envelope and
 * volume and operator 1's parameter from a clamped intensity before starting the voice. The
 * indices 0 and 1 rely on the creation order in initializeWithVoices.
 */
using UnityEngine;

namespace SoundPrefabs
{
	using Blunt.Synthesis;

	class LandSound : SoundPrefab
	{
		FMSynth.Voice current;
		public LandSound(FMSynth s) : base(s) {;}
		
		public void play(float volume, float intensity) {
			current = stealOldestVoice();
			current.stop();
			intensity = Mathf.Clamp01(intensity);

			// With intensity 0.5 this gives decay 50 + 450 = 500 and volume 0.11 + 0.25 = 0.36.
			// Any intensity above 1 is clamped and gives 950 and 0.61.
			current.operators[0].envelope.setADSR(1,50 + intensity*900,-120,100);
			current.operators[0].volume = 0.11f + intensity * 0.5f;
			current.operators[1].parameterSetValue(intensity);
			current.play(volume);
		}
		
		public override void initializeWithVoices(int numVoices) {
			initialize(numVoices, (voice) => {
				FMSynth.Voice.Operator o;
				// noise source
				o = voice.createAndAddOperator();
				o.isFixed=true;
				o.kind = FMSynth.Voice.Operator.Kind.Noise;
				o.isModulator=false;
				o.envelope.setADSR(1,2000,-96,1000);
				o.mix = 1;
				o.volume = 2;
				// narrow band depth modulator
				o = voice.createAndAddParameter(0);
				o.isModulator=true;
				o.volume = 0.3f;
				// lowpass filter with its cutoff/q modulated by the narrow band depth modulator
				o = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP,72,3);
			});
			// current starts as the buffer's newest voice and is replaced on each play.
			current = voices.newest();
		}
	}
	
	class BallLandSound : SoundPrefab
	{
		FMSynth.Voice current;
		public BallLandSound(FMSynth s) : base(s) {;}
		public void play(float volume, float intensity) {
			current = stealOldestVoice();
			current.stop ();
			intensity = Mathf.Clamp01(intensity);
			
			// Same mapping as LandSound with a longer base decay: intensity 0.5 gives 250 + 600 =
			// 850.
			current.operators[0].envelope.setADSR(1,250 + intensity*1200,-120,100);
			current.operators[0].volume = 0.11f + intensity * 0.5f;
			current.operators[1].parameterSetValue(intensity);
			current.play(volume);
		}
		public override void initializeWithVoices(int numVoices) {
			initialize(numVoices, (voice) => {
				FMSynth.Voice.Operator o;
				// noise source
				o = voice.createAndAddOperator();
				o.isFixed=true;
				o.kind = FMSynth.Voice.Operator.Kind.Noise;
				o.isModulator=false;
				o.envelope.setADSR(1,2000,-96,1000);
				o.mix = 1;
				o.volume = 2;
				// narrow band depth modulator
				o = voice.createAndAddParameter(0);
				o.isModulator=true;
				o.volume = 0.3f;
				// lowpass filter with its cutoff/q modulated by the narrow band depth modulator
				o = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP,45,6);
			});
			current = voices.newest();
		}
	}
	

}
