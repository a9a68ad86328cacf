/*
 * Plays a set of instruments, each pairing a rhythm source, a note generator and a voice buffer
 * with its own callback token. Starting the piece arms every token. Each time an instrument's
 * token fires, it asks the rhythm for the next delay, plays the generated notes through the shared
 * sequencer and re-arms itself. Stopping goes through a separate token that, when it fires,
 * disables all instrument tokens and resets their rhythms.
 */
using UnityEngine;
using System.Collections.Generic;
using Blunt.Synthesis;
using Blunt.ImageSignalTransforms;
using Blunt.Probability.Music;

namespace Blunt.Sound.GenerativeMusic
{
	public class MusicPiece<Synth> where Synth : SequencingSynthesizer<Synth>
	{
		bool isPlaying;
		Sequencer<Synth> sequencer;
		CallbackSequencer<Synth> cbseq;
		CallbackSequencer<Synth>.Token stopToken;
		List<Instrument> instruments = new List<Instrument> ();
		Synth synth;

		public MusicPiece (Sequencer<Synth> s, CallbackSequencer<Synth> cbs, Synth hostSynth)
		{
			isPlaying = false;
			sequencer = s;
			this.cbseq = cbs;
			synth = hostSynth;
		}

		public class Instrument
		{
			public System.Func<PlayHead, Sequencer<Synth>.NoteInfo[]> harmonicGenerator;
			public RandomSequenceList rsl;
			public Sequencer<Synth> sequencer;
			public GenericVoiceBuffer buffer;
			public CallbackSequencer<Synth>.Token token;

			public void onTokenCallback (CallbackSequencer<Synth>.Token t, PlayHead p)
			{
				// When the rhythm reports isStartAndNotZero, this call only waits for the first
				// moment and plays nothing.
				if (rsl.isStartAndNotZero (p))
				{
					t.callbackIn (rsl.getNextMoment (p));
				} else
				{
					double delay = rsl.getNextMoment (p);
					Sequencer<Synth>.NoteInfo[] notes = harmonicGenerator.Invoke (p);

					sequencer.playNotes (buffer, notes);

					t.callbackIn (delay);
				}
			}
		}

		public Instrument createAndAddInstrument (GenericVoiceBuffer voiceBuf, RandomSequenceList rhythm, System.Func<PlayHead, Sequencer<Synth>.NoteInfo[]> harmonicMusicGenerator)
		{
			Instrument i = new Instrument ();
			i.buffer = voiceBuf;
			i.rsl = rhythm;
			i.harmonicGenerator = harmonicMusicGenerator;
			i.sequencer = this.sequencer;
			i.token = cbseq.createCallbackToken (i.onTokenCallback);
			instruments.Add (i);

			return i;
		}

		public bool isCurrentlyPlaying ()
		{
			return isPlaying;
		}

		/// <summary>
		/// Arms every instrument token with the same start delay, and drops a stop that is still
		/// due. It does nothing while the piece is already playing.
		/// </summary>
		public void playPiece (PlayHead.TimeOffset delay)
		{
			if (!isPlaying)
			{
				// stopToken is null until a stop has been requested, and List.Remove then finds
				// nothing to remove.
				cbseq.removeToken (stopToken);
				foreach (Instrument i in instruments)
				{
					i.token.callbackIn (delay);
				}
				isPlaying = true;
			}
		}

		public void resumePiece (PlayHead.TimeOffset t)
		{
			if (!isPlaying)
			{
				cbseq.removeToken (stopToken);
				foreach (Instrument i in instruments)
				{
					// A token resumes only if it still held a delay when it was stopped, and that
					// delay is extended by t. Tokens that were stopped with nothing pending stay
					// idle.
					i.token.resumeCallbacks (synth.getPlayHead (), t);
				}
				isPlaying = true;
			}
		}

		private void delayedStopCall (CallbackSequencer<Synth>.Token t, PlayHead p)
		{
			foreach (Instrument i in instruments)
			{
				i.token.disableAnyCallbacks ();
				i.rsl.resetSequencer ();
			}
			isPlaying = false;
			// The stop token removes itself, so each stop request creates a fresh token.
			cbseq.removeToken (t);
		}

		public void stopPiece (PlayHead.TimeOffset delay)
		{
			if (isPlaying)
			{
				// isPlaying is cleared at once rather than when the stop fires, so playPiece or
				// resumePiece can cancel the stop before it is due.
				isPlaying = false;
				stopToken = cbseq.createCallbackToken (delayedStopCall);
				stopToken.callbackIn (delay);
			}
		}

	}
}
