using System;

namespace Blunt.Synthesis
{
	public interface GenericVoiceBuffer
	{
		Voice stealOldestVoice ();
	}

	/// <summary>
	/// A pool of voices taken from one synthesizer, handed out least recently played first.
	/// </summary>
	public class VoiceBuffer<T> : GenericVoiceBuffer where T : Voice
	{
		protected CFrontQueue<T> voices = new CFrontQueue<T> ();
		protected Synthesizer hostSynth;

		public VoiceBuffer (Synthesizer synth)
		{
			hostSynth = synth;
		}

		public void initialize (int numVoices, Action<T> setup)
		{
			for (int i = 0; i < numVoices; i++)
			{
				T voice = (T)hostSynth.createVoice ();
				setup (voice);
				voices.push (voice);
			}
		}

		public void foreachVoice (Action<T> action)
		{
			foreach (T voice in voices)
				action (voice);
		}

		/// <summary>
		/// The voice at the front was played least recently; it moves to the back and is returned.
		/// </summary>
		public virtual T stealOldestVoice ()
		{
			T oldest = voices.pop ();
			voices.push (oldest);
			return oldest;
		}

		Voice GenericVoiceBuffer.stealOldestVoice ()
		{
			return stealOldestVoice ();
		}
	}
}
