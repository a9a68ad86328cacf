using Blunt.Sound;
using Blunt.Sound.GenerativeMusic;

namespace Blunt.Synthesis
{
	/// <summary>
	/// A synthesizer together with a note sequencer and a callback sequencer running on it.
	/// </summary>
	public class SequencerSystem<S> where S : class, SoundStage, SequencingSynthesizer<S>, new()
	{
		public S synth;
		public Sequencer<S> sequencer;
		public CallbackSequencer<S> callbackSequencer;

		public SequencerSystem ()
		{
			synth = new S ();
			sequencer = new Sequencer<S> (synth);
			callbackSequencer = new CallbackSequencer<S> (synth);
		}

		public void addToMixerChannel (Mixer.MixerChannel channel)
		{
			channel.addStage (synth);
		}
	}
}
