/*
 * Defines more SoundPrefab presets for wind, impacts, drums and a reward tone. Most only override
 * initializeWithVoices to build each voice's operators once. RotatingWindResitance and BlowingWind
 * also have setters that move operators after setup, so initializeWithVoices has to run first.
 * BlowingWind can only reach operators through the lists filled during initialization, so
 * setBlowingIntensity does nothing before then. RotatingWindResitance reaches its operators by
 * list index, so its setters depend on the creation order in initializeWithVoices. WaterSplash
 * plays one-shots by taking a voice from stealOldestVoice, stopping it, setting its pitch and
 * volume, and playing it again.
 */
using UnityEngine;
using Blunt.Synthesis;
using System.Collections.Generic;

namespace SoundPrefabs
{
/// <summary>
/// Holds the object count and rotation frequency as state, and apply recomputes operator
/// frequencies from both whenever either changes.
/// </summary>
public class RotatingWindResitance : SoundPrefab {
	/// <summary>
	/// Both fields start at zero, so omega is 0 until a setter runs.
	/// </summary>
	int numObjects = 0;
	float angularFrequency;
	
	public RotatingWindResitance(FMSynth s) : base(s) { }	
	
	public void setNumResistingObjects(int objects) {
		numObjects = objects;
		apply();
	}
	
	public void setRotatingFrequency(float frequency) {
		angularFrequency = frequency;			
		apply();
	}
	public void setProperties(float frequency, int objects) {
		angularFrequency = frequency;
		numObjects = objects;			
		apply();
	}
	/// <summary>
	/// omega = numObjects * angularFrequency * hzToRads. For example, 3 objects at 2 Hz give 6 Hz
	/// in radians. filterAddition = atan(frequency) * 1.3, so 2 Hz gives about 1.107 * 1.3 ≈ 1.44.
	/// Because of atan it never goes above about 2.04, however fast the rotation. A frequency of 0
	/// gives 0 for both, and a negative frequency gives a negative filter goal.
	/// </summary>
	void apply() {
		var omega = numObjects * this.angularFrequency * EnvironmentTuning.hzToRads;
		var filterAddition = Mathf.Atan(this.angularFrequency) * 1.3f;
		foreachVoice((v) => {
			// The indices follow the creation order in initializeWithVoices: 2 is
			// signed_number_of_objects, 3 is param2, 5 is filterMod, 6 is tone and 7 is op4.
			// Reordering or inserting operators there changes what this method touches.
			v.operators[2].omega = omega;
		
			v.operators[7].omega = omega * 1.5f;
			// Only the filter parameter glides, with a goal time of 10; the omega values above are
			// set at once.
			v.operators[3].parameterSetGoal(filterAddition, 10);
			
			v.operators[5].omega = omega * 3;
			v.operators[6].omega = omega * 3;
		});
	}

	/// <summary>
	/// Index 1 is the Multiplicative parameter created second in initializeWithVoices, which starts
	/// at 0. The wind stays silent until this method sets a goal.
	/// </summary>
	public void setVolume(float volume, float transitionTime) {
		foreachVoice((voice) => {
			voice.operators [1].parameterSetGoal(volume, transitionTime);
		});
	}

	/// <summary>
	/// The omega below uses the field values at the time of the call. Voices built before
	/// setProperties start at 0 until apply runs.
	/// </summary>
	public override void initializeWithVoices(int numVoices) {
		initialize (numVoices, (voice) => {
			var noise1 = voice.createAndAddOperator ();
			noise1.kind = FMSynth.Voice.Operator.Kind.Noise;
		
			var param = voice.createAndAddParameter (0f);
			param.op = FMSynth.Voice.Operator.Operation.Multiplicative;
		
			var signed_number_of_objects = voice.createAndAddOperator ();
			signed_number_of_objects.isFixed = true;
			signed_number_of_objects.isModulator = true;
			signed_number_of_objects.phaseOffset = Mathf.PI * 1.5f;
			signed_number_of_objects.omega = numObjects * this.angularFrequency * EnvironmentTuning.hzToRads;
			signed_number_of_objects.volume = 0.7f;
		
			var param2 = voice.createAndAddParameter (0f);
			param2.volume = 4f;
			param2.isModulator = true;
			param2.mix = 0.5f;
		
			var filter = voice.createAndAddFilter (FMSynth.Voice.Operator.FilterTypes.LP, 50, 3);
		
			var filterMod = voice.createAndAddOperator ();
			filterMod.isModulator = true;
			filterMod.isFixed = true;
			filterMod.volume = 0.7f;
		
			var tone = voice.createAndAddOperator ();
			tone.mix = 0.0075f;
			tone.isFixed = true;
			var op4 = voice.createAndAddOperator ();
		
			op4.isFixed = true;
			op4.isModulator = false;
			op4.mix = 0.1f;
			op4.phaseOffset = Mathf.PI * 1.5f;
			op4.op = FMSynth.Voice.Operator.Operation.Multiplicative;
		}); 
	}
	
};

public class Kick : SoundPrefab {
	public Kick (FMSynth s) : base(s) { }
	
	public override void initializeWithVoices(int voices) {	
		initialize (voices, (voice) => {
			var noise = voice.createAndAddOperator();
			noise.isFixed = true;
			noise.kind = FMSynth.Voice.Operator.Kind.Noise;
			noise.isModulator = false;
			noise.envelope.setADSR(1, 200, -48, 200);
			noise.mix = 1;
			noise.volume = 2;
			
			var sub = voice.createAndAddRandomOffset();
			sub.isModulator = true;
			sub.volume = 0.15f;
			
			var lowPass = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 63, 8);
			
			var imp = voice.createAndAddOperator();
			imp.isFixed = true;
			imp.phaseOffset = Mathf.PI;
			imp.envelope.setADSR(1, 800, -96, 1000);
			// imp is fixed at a quarter of the tempo frequency, at volume 15 as a modulator, with
			// an 800 decay to -96. It gives the kick a strong early pitch sweep.
			imp.omega = EnvironmentTuning.bpmFreq * 0.25f;
			imp.isModulator = true;
			imp.volume = 15;
			
			var body = voice.createAndAddOperator();
			body.kind = FMSynth.Voice.Operator.Kind.Sine;
			body.op = FMSynth.Voice.Operator.Operation.Additive;
			body.volume = 2;
			body.envelope.setADSR(0, 400, -96, 1000);
			body.mix = 0.6f;
			// The body runs at 0.125 times the pitch, which is three octaves below the A4 set at
			// the end of the lambda.
			body.pitchRelation = 0.125f;
			
			var bandPass = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.BP, 80, 12);
			bandPass.mix = 0.5f;
			
			voice.setPitch(EnvironmentTuning.A4, 0);
		});
	}
}

public class BlowingWind : SoundPrefab {
  /// <summary>
  /// Both lists are filled by initializeWithVoices, one entry per voice, so setBlowingIntensity can
  /// reach every voice without going through the voice objects.
  /// </summary>
  List<FMSynth.Voice.Operator> blowingParameter = new List<FMSynth.Voice.Operator>();
  List<FMSynth.Voice.Operator> volume = new List<FMSynth.Voice.Operator>();


  public BlowingWind(FMSynth s) : base(s) { }
  
  /// <summary>
  /// Pops one voice and pushes that same voice straight back before returning it, so the collection
  /// keeps its contents after the call.
  /// </summary>
  public override FMSynth.Voice stealOldestVoice() {
    var oldest = voices.pop();
    voices.push(oldest);
    return oldest;
  }

  /// <summary>
  /// The volume goal is Clamp01(0.5·i³ + 0.1), and it always uses 10 rather than the caller's
  /// transition time. Intensity 0 gives 0.1, intensity 1 gives 0.6, and from about 1.22 upward the
  /// result is clamped to 1. Negative intensities below about -0.58 clamp to 0.
  /// </summary>
  public void setBlowingIntensity(float intensity, float milisecondsToTransition) {
    foreach (var parameter in blowingParameter) {
        parameter.parameterSetGoal(intensity, milisecondsToTransition);
    }
    foreach (var vol in volume) {
        vol.parameterSetGoal(Mathf.Clamp01(0.5f*intensity*intensity*intensity + 0.1f), 10);
    }
  }
  
  public override void initializeWithVoices(int voices) {	
    // Clearing first means the setter only reaches the parameters of the voices built by this
    // call.
    this.blowingParameter.Clear();
    initialize (voices, (voice) => {
      var noise0 = voice.createAndAddOperator();
      noise0.kind = FMSynth.Voice.Operator.Kind.Noise;
      noise0.envelope.setADSR(11000, 200, -5, 2000);
      noise0.volume = 2;

      // This parameter starts at 0 and is scaled by volume 3.5 as a modulator, so the intensity
      // set by setBlowingIntensity is what moves it.
      var wind_influence = voice.createAndAddParameter(0.0f);
      wind_influence.volume = 3.5f;
      wind_influence.isModulator = true;
      blowingParameter.Add(wind_influence);

      var lp = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 10, 5);

      var bp = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.BP, 300, 7);
      bp.mix = 0.4f;

      // A Multiplicative parameter that starts at 0, so the voice is silent until
      // setBlowingIntensity sets a volume goal.
      var param = voice.createAndAddParameter(0);
      param.op = FMSynth.Voice.Operator.Operation.Multiplicative;
      volume.Add(param);
    });	
  }
};

public class SonicBoom : SoundPrefab {
	public SonicBoom (FMSynth s) : base(s) { }
	
	public override void initializeWithVoices(int voices) {	
		initialize (voices, (voice) => {
			var op1 = voice.createAndAddOperator();
			op1.isFixed = true;
			op1.kind = FMSynth.Voice.Operator.Kind.Noise;
			op1.isModulator = false;
			op1.envelope.setADSR(1, 2000, -12, 1000);
			op1.mix = 1;
			op1.volume = 2;
			
			var sub = voice.createAndAddRandomOffset();
			sub.isModulator = true;
			sub.volume = 0.15f;
			
			var op2 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 55, 7);
			
			voice.setPitch(EnvironmentTuning.A4, 0);
		});
		
	}
}

/// <summary>
/// Two operators: a modulator held at full level, and a carrier with a 20 decay to -96, which makes
/// a short click at A4.
/// </summary>
public class Metronome : SoundPrefab {
	public Metronome (FMSynth s) : base(s) { }
	
	public override void initializeWithVoices(int voices) {	
		initialize (voices, (voice) => {
			var op1 = voice.createAndAddOperator();
			op1.isModulator = true;
			op1.envelope.setADSR(0, 0, 0, 1000);
			
			var op2 = voice.createAndAddOperator();
			op2.envelope.setADSR(1, 20, -96, 10);
			
			voice.setPitch(EnvironmentTuning.A4, 0);
		});		
	}
}

public class WaterSplash : SoundPrefab {
	public WaterSplash (FMSynth s) : base(s) { }
	
	/// <summary>
	/// Velocity is clamped to 0..1. Pitch maps linearly to 22..42 and volume is velocity squared.
	/// For example, 0.5 gives pitch 32 and volume 0.25, so soft entries drop off faster than
	/// linearly.
	/// </summary>
	public void playWaterEntry(float velocity) {
		var voice = stealOldestVoice();	
		velocity = Mathf.Clamp01(velocity);
		// The stolen voice may still be sounding, so it is stopped, given new settings, and then
		// started again by play.
		voice.stop();
		voice.setPitch(22 + velocity*20);
		voice.volume = velocity * velocity;
		voice.play();		
	}
  
	/// <summary>
	/// The same steps as the entry, but with a narrower pitch range of 22..27 and a volume equal to
	/// velocity. For example, 0.5 gives pitch 24.5 and volume 0.5.
	/// </summary>
	public void playWaterExit(float velocity) {
		var voice = stealOldestVoice();	
		velocity = Mathf.Clamp01(velocity);
		voice.stop();
		voice.setPitch(22 + velocity * 5);
		voice.volume = velocity;
		voice.play();		
	}
	
	public override void initializeWithVoices(int voices) {	
		initialize (voices, (voice) => {
			var splash = voice.createAndAddOperator();
			splash.isFixed = true;
			splash.kind = FMSynth.Voice.Operator.Kind.Noise;
			splash.isModulator = false;
			splash.envelope.setADSR(1, 2000, -48, 200);
			splash.mix = 1;
			splash.volume = 2;
			
			var sub = voice.createAndAddRandomOffset();
			sub.isModulator = true;
			sub.volume = 1f;
			
			var imp2 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 63, 8);
			imp2.mix = 0.6f;
			
			var imp = voice.createAndAddOperator();
			imp.isFixed = false;
			imp.phaseOffset = Mathf.PI;
			imp.envelope.setADSR(1, 800, -96, 1000);
			imp.omega = EnvironmentTuning.bpmFreq * 0.25f;
			imp.isModulator = true;
			imp.volume = 15;
			imp.pitchRelation = 0.001f;

			var splash2 = voice.createAndAddOperator();
			splash2.kind = FMSynth.Voice.Operator.Kind.Sine;
			splash2.op = FMSynth.Voice.Operator.Operation.Additive;
			splash2.volume = 2;
			splash2.envelope.setADSR(0, 4000, -96, 1000);
			splash2.isModulator = true;
			splash2.pitchRelation = 0.125f;
			
			var op9 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.BP, 80, 8);
			op9.mix = 0.7f;
			
			voice.setPitch(EnvironmentTuning.A4, 0);

			var f1 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.BP, 50, 4);
			f1.modulationDepth = 0.6f;
			f1.envelope.setADSR(3000, 1000, -24, 10000);
			f1.mix = 0.5f;

			var f2 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.BP, 100, 4);
			// f2 uses the same envelope shape as f1 but a negative depth of -4, so it is driven
			// the other way from f1, and much harder.
			f2.modulationDepth = -4f;
			f2.envelope.setADSR(3000, 1000, -24, 10000);
			f2.mix = 0.4f;

			// A high-pass at 40 and a low-pass at 8000 close the chain and bound the band of the
			// whole splash.
			var flat = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.HP, 40, 1);

			var flat2 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 8000, 0.1f);
		});
	}
}

public class RewardSound : SoundPrefab {
	public RewardSound (FMSynth s) : base(s) { }
	
	public override void initializeWithVoices(int voices) {	
		initialize (voices, (voice) => {
			var fifth = voice.createAndAddOperator();
			fifth.isFixed = true;
			fifth.omega = EnvironmentTuning.radiansFromComposite(EnvironmentTuning.Pitch.A, 3, 0);
			fifth.isModulator = true;
			fifth.volume = 2.0f;
			// The attack is 100000, so this modulator's depth rises slowly over the whole note.
			fifth.envelope.setADSR(100000f, 0, 0, 1000);
			
			var octave = voice.createAndAddOperator();
			octave.isFixed = true;
			octave.omega = EnvironmentTuning.radiansFromComposite(EnvironmentTuning.Pitch.A, 1, 0);
			octave.isModulator = true;
			octave.op = FMSynth.Voice.Operator.Operation.Multiplicative;
			
			var octave2 = voice.createAndAddOperator();
			octave2.isFixed = true;
			// octave2 runs at 0.99 of octave's frequency and mixes in at half, so the two beat
			// slowly against each other.
			octave2.omega = EnvironmentTuning.radiansFromComposite(EnvironmentTuning.Pitch.A, 1, 0) * 0.99f;
			octave2.isModulator = true;
			octave2.op = FMSynth.Voice.Operator.Operation.Multiplicative;
			octave2.mix = 0.5f;
			
			
			var top = voice.createAndAddOperator();
			top.isFixed = true;
			top.omega = EnvironmentTuning.radiansFromComposite(EnvironmentTuning.Pitch.A, 3, 0);
			top.envelope.setADSR(10, 40000, -96, 1000);
			
			voice.setPitch(EnvironmentTuning.A4, 0);
		});
	}
}

public class Snare : SoundPrefab {
	public Snare (FMSynth s) : base(s) { }
	
	public override void initializeWithVoices(int voices) {	
		initialize (voices, (voice) => {
			var op1 = voice.createAndAddOperator();								
			// op1 is fixed at 150 Hz whatever the note, and op3 at 33 Hz. The snare's tone does
			// not follow setPitch.
			op1.omega = EnvironmentTuning.hzToRads * 150;
			op1.isFixed = true;
			op1.envelope.setADSR(0, 350, -64, 200);			
			
			var op3 = voice.createAndAddOperator();
			op3.isFixed = true;
			op3.envelope.setADSR(0, 300, -6, 0);
			op3.omega = EnvironmentTuning.hzToRads * 33f;
			op3.op = FMSynth.Voice.Operator.Operation.Multiplicative;
			
			var op2 = voice.createAndAddOperator();
			op2.kind = FMSynth.Voice.Operator.Kind.Noise;
			op2.volume = 1.5f;
			op2.isModulator = true;
			
			var op9 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.LP, 200, 8);
			op9.envelope.setADSR(2000, 200, -24, 200);
			op9.modulationDepth = 0.5f;
			op9.isModulator = false;

			var op5 = voice.createAndAddOperator();
			op5.kind = FMSynth.Voice.Operator.Kind.Noise;
			op5.envelope.setADSR(0, 250, -96, 0);
			op5.mix = 0.5f;
			op5.op = FMSynth.Voice.Operator.Operation.Additive;
			
			var op7 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.BP, 150, 5);
			// A negative modulationDepth drives this band-pass's cutoff the other way from the
			// envelope, unlike op9's positive 0.5.
			op7.modulationDepth = -0.8f;
			op7.envelope.setADSR(60, 300, -64, 0);
			op7.mix = 0.8f;
			
			var sub = voice.createAndAddRandomOffset();
			sub.isModulator = true;
			sub.volume = 2;
			
			var op11 = voice.createAndAddFilter(FMSynth.Voice.Operator.FilterTypes.BP, 250, 5);
			op11.mix = 0.65f;

			voice.setPitch(EnvironmentTuning.A4, 0);
		});
	}
}

}
