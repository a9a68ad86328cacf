using UnityEngine;

namespace Blunt.Synthesis
{
	/// <summary>
	/// A playable voice of a synthesizer. It is silent (disabled) until played.
	/// </summary>
	public abstract class Voice
	{
		public bool enabled = false;
		public float volume = 1.0f;
		public float timeAtPlay;
		public int timeSinceLastThreshold;
		public bool dontKillOnSilence;
		public int midiNote;
		public ADSREnvelope adsr = new ADSREnvelope ();

		protected Voice (Synthesizer synth)
		{
		}

		public abstract void setPitch (float frequency);

		public abstract void play ();

		public abstract void play (float volumeInDBs);

		public virtual void stop ()
		{
			enabled = false;
			adsr.stop ();
		}

		public virtual void release ()
		{
			adsr.release ();
		}

		/// <summary>
		/// Tunes the voice to a note number (A4 = 69), detuned by the given cents.
		/// </summary>
		public void setPitch (int note, float detuneInCents = 0)
		{
			setPitch (EnvironmentTuning.pitchFromNote (note + detuneInCents / 100f));
		}
	}

	public interface Synthesizer
	{
		Voice createVoice ();
	}

	public interface SynthSequenceCallback<S>
	{
		void onSequenceCallback (S synth, PlayHead p);
	}

	/// <summary>
	/// A synthesizer that runs its sequencers once per block, before advancing its play head.
	/// </summary>
	public interface SequencingSynthesizer<S>
	{
		void addSequencer (SynthSequenceCallback<S> cb);

		void removeSequencer (SynthSequenceCallback<S> cb);

		PlayHead getPlayHead ();
	}
}
