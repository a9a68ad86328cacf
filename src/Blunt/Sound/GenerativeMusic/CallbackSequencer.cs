/*
 * Schedules timed callbacks against a synthesiser's playhead. The constructor registers with the
 * synth, which then calls onSequenceCallback. Each pending token fires once when the playhead
 * reaches its start offset plus delay, in beats. After firing, a token stays idle until callbackIn
 * arms it again.
 */
using UnityEngine;
using System.Collections.Generic;
using Blunt.Synthesis;

namespace Blunt.Sound.GenerativeMusic
{
	public class CallbackSequencer<Synth> : SynthSequenceCallback<Synth> where Synth : SequencingSynthesizer<Synth>
	{
		public class Token
		{
			private System.Action<CallbackSequencer<Synth>.Token, PlayHead> callback;
			private PlayHead ph;
			public PlayHead.TimeOffset timeStamp, deltaTime;
			public bool isCallbackPending;

			public Token (System.Action<CallbackSequencer<Synth>.Token, PlayHead> callbackFunction, PlayHead p)
			{
				this.callback = callbackFunction;
				this.ph = p;
			}

			public void callbackIn (PlayHead.TimeOffset t)
			{
				isCallbackPending = true;
				// The delay counts from the playhead's offset at arming time, not from when the
				// token last fired.
				timeStamp = ph.getCurrentOffset ();
				deltaTime = t;
			}

			public void disableAnyCallbacks ()
			{
				isCallbackPending = false;
			}

			public void resumeCallbacks (PlayHead p, PlayHead.TimeOffset t)
			{
				// A zero delay means nothing was pending when the token stopped, because
				// doCallback zeroes the delay, so such tokens stay idle. Otherwise the stored
				// delay plus t restarts from the given playhead's current offset.
				if (deltaTime.beats != 0)
				{
					this.timeStamp = p.getCurrentOffset ();
					deltaTime += t;
					isCallbackPending = true;
				}
			}

			public void doCallback (PlayHead newPlayhead)
			{
				this.ph = newPlayhead;
				this.isCallbackPending = false;
				// Pending state and timing are cleared before the callback runs, so a callback
				// that calls callbackIn re-arms the token cleanly.
				this.timeStamp = this.deltaTime = PlayHead.TimeOffset.zero;
				callback.Invoke (this, ph);
			}
		}

		List<Token> tokens;
		Synth synth;

		public CallbackSequencer (Synth s)
		{
			synth = s;

			synth.addSequencer (this);

			tokens = new List<Token> ();
		}
		
		public Token createCallbackToken (System.Action<Token, PlayHead> callbackFunction)
		{
			Token t = new Token (callbackFunction, synth.getPlayHead ());
			tokens.Add (t);

			return t;
		}


		public void removeToken (Token t)
		{
			tokens.Remove (t);
		}

		public void onSequenceCallback (Synth s, PlayHead p)
		{
			double moment = p.preciseTiming;

			for (int i = 0; i < tokens.Count; i++)
			{
				if (tokens [i].isCallbackPending)
				{
					// The due time is compared in beats against preciseTiming, so an overdue token
					// fires on the next pass.
					if (moment >= (tokens [i].timeStamp + tokens [i].deltaTime).beats)
					{
						tokens [i].doCallback (p);
					}
				}
			}
		}
	}
}
