/*
 * Synthesises sound from image colour coefficients by turning them into 512-sample stereo
 * wavetables, with red on the left and green on the right. Voices read these tables at their own
 * pitch. Each GlobalData update calls resynthesize, which builds a new table pair and publishes a
 * WaveBasis that crossfades from the previous pair to the new one. process runs the registered
 * sequencers, advances the playhead, then mixes every enabled voice, reading both pairs with
 * linear interpolation and blending them by the shared crossfade phase. The voice and sequencer
 * lists are replaced by new copies on change, so a loop already running keeps the list it started
 * with.
 */
using UnityEngine;
using System.Collections.Generic;
using Blunt.Utils;
using Blunt.ImageSignalTransforms;
using Blunt.Filters;

namespace Blunt.Synthesis
{
	public class ImageSynth : Blunt.Sound.SoundStage, Synthesizer, SequencingSynthesizer<ImageSynth>
	{
		public enum SynthesisMethod
		{
			Linear,
			Logarithmic,
			Harmonic
		}

		/// <summary>
		/// a holds the previous tables and b the newest ones. phase moves from 0 (all a) to 1 (all
		/// b), advancing by omega per sample frame.
		/// </summary>
		class WaveBasis
		{ 
			public float[] aLeft, bLeft, aRight, bRight;
			public float phase, omega;

			public WaveBasis (float[][] a, float[][] b)
			{
				this.phase = this.omega = 0.0f;
				this.aLeft = a [0];
				this.bLeft = b [0];
				this.aRight = a [1];
				this.bRight = b [1];
			}

			public void resetProgression (float phaseOffset = 0, float omegaStep = 0)
			{
				this.phase = phaseOffset;
				this.omega = omegaStep;
			}
		}

		public class Voice : Synthesis.Voice
		{
			public class Osc
			{
				/// <summary>
				/// Here omega is a pitch ratio: process multiplies it by the voice's table step, so
				/// a value of 2 plays an octave above the voice frequency.
				/// </summary>
				public float phase, omega, volume;

				public Osc (float p, float o, float v)
				{
					phase = p;
					omega = o;
					volume = v;
				}
			}

			public List<Osc> oscillators = new List<Osc>();

			public float frequency;

			ImageSynth hostSynth;

			public Voice (ImageSynth synth) : base (synth)
			{
				hostSynth = synth;
			}

			public void addOscillator (float relation, float volume = 1.0f)
			{
				oscillators.Add (new Osc (0.0f, relation, volume));
			}

			public override void setPitch (float freq)
			{
				frequency = freq;
			}

			public override void play ()
			{
				this.enabled = false;

				foreach (Osc o in oscillators)
				{
					o.phase = 0.0f;
				}

				// timeSinceLastThreshold restarts the silence count that process uses to disable
				// quiet voices.
				this.timeAtPlay = (float)hostSynth.getPlayHead ().timeInSeconds;
				this.timeSinceLastThreshold = 0;
				this.enabled = true;

				this.adsr.stop ();
			}

			public override void play (float volumeInDBs)
			{
				volume = MathExt.dbToFraction (volumeInDBs);
				play ();
			}
		}


		public int lengthAverage = 8;

		SynthesisMethod method;
		public CResizableContainer<float>[] phaseOffsets;
		CheapRandom ran = new CheapRandom (0);

		WaveBasis sMat1, sMat2;

		float lastUpdateTime, actualSynthTime;
		public float synthesisFps;

		bool widen = true;

		float offsetPhase;

		float cutoffThreshold;

		int numSamplesToCut;

		List<Voice> voices = new List<Voice> ();

		public int numVoices = 0;
		public int numActiveVoices = 0;
		public int numActiveOperators = 0;

		bool debug = true;

		public const int bufferSize = 512;
		public float[][] bufferOne = new float[2][];
		public float[][] bufferTwo = new float[2][];
		public float[][] bufferThree = new float[2][];
		int latency = 1024;

		public float denormalFlush = EnvironmentTuning.denormalFlush;

		public float tempo = 0.025f;

		PlayHead playHead = new PlayHead ();

		List<SynthSequenceCallback<ImageSynth>> sequencers = new List<SynthSequenceCallback<ImageSynth>> ();

		CResizableContainer<float> envBuf = new CResizableContainer<float> ();
		CResizableContainer<float> voiceBuf = new CResizableContainer<float> ();

		public ImageSynth ()
		{
			phaseOffsets = new CResizableContainer<float>[2];

			setCutThreshold (-110.0f);
			// A voice must stay below the cut threshold for more than a quarter second of samples
			// before it is disabled.
			numSamplesToCut = (int)EnvironmentTuning.sampleRate / 4;

			lastUpdateTime = 0.0f;

			for (int i = 0; i < 2; i++)
			{
				// Two slots beyond 512 keep the interpolating reads at position + 1 in range.
				// resynthesize fills them by continuing the waveform, so for whole-number
				// harmonics slot 512 repeats slot 0.
				bufferOne [i] = new float[bufferSize + 2];
				bufferTwo [i] = new float[bufferSize + 2];
				bufferThree [i] = new float[bufferSize + 2];
				phaseOffsets [i] = new CResizableContainer<float> ();
			}

			GlobalData.instance ().onDataUpdate += () => {
				resynthesize (GlobalData.instance ().imageSynthTexture);
			};
		}

		public SynthesisMethod synthesisMethod {
			get {
				return method;
			}
			set {
				this.method = value;
			}
		}

		void updatePhaseTables (uint harmonics)
		{
			// Phases are redrawn only when the harmonic count changes, so successive tables with
			// the same count keep the same per-harmonic phases.
			if (phaseOffsets [0].size () != harmonics)
			{
				phaseOffsets [0].ensureSize (harmonics);
				phaseOffsets [1].ensureSize (harmonics);

				for (int i = 0; i < harmonics; i++)
				{
					phaseOffsets [0] [i] = ran.random01 ();
					phaseOffsets [1] [i] = ran.random01 ();
				}
			}
		}

		public void resynthesize (ColourImageCoeffs1D coeffs)
		{
			float delta = (Time.time - lastUpdateTime);
			lastUpdateTime = Time.time;

			// While the previous crossfade has not reached phase 1, the update is dropped.
			// lastUpdateTime has already moved, so delta measures the time since the last call,
			// whether or not that call was accepted.
			if (sMat1 != null && sMat1.phase < 1.0f)
			{
				return;
			}


			uint harmonics = (uint)coeffs.bufferSize;

			updatePhaseTables (harmonics);

			double[] 	redCoeffs = coeffs.red.getData (),
						greenCoeffs = coeffs.green.getData (),
						blueCoeffs = coeffs.blue.getData ();

			float[] sineTable = EnvironmentTuning.sineLut512;

			// The widened path reads the table at indices up to 512.
			if (sineTable.Length < bufferThree [0].Length)
			{
				Debug.Log ("Warning! GlobalData.sineLut is shorter than it's supposed to be!");
			}

			// bufferThree holds the oldest pair and is reused as the target. It is zeroed first
			// because the harmonics are summed into it.
			System.Array.Clear (bufferThree [0], 0, bufferThree [0].Length);
			System.Array.Clear (bufferThree [1], 0, bufferThree [0].Length);

			if (!widen)
			{
				// Harmonic i reads the sine at i table steps per sample, with t·i masked to
				// 0..511. Red and green each keep only their excess over the other, clipped to
				// 0..1.
				for (uint i = 0; i < harmonics; i++)
				{
					float redVolume = (float)(MathExt.confineTo (redCoeffs [i] - greenCoeffs [i], 0.0, 1.0));
					float greenVolume = (float)(MathExt.confineTo (greenCoeffs [i] - redCoeffs [i], 0.0, 1.0));

					for (uint t = 0; t < bufferThree [0].Length; t++)
					{
						bufferThree [0] [t] += redVolume * sineTable [t * i & 511];
						bufferThree [1] [t] += greenVolume * sineTable [t * i & 511];
					}
				}
			}
			else
			{
				for (uint i = 0; i < harmonics; i++)
				{
					float redVolume = (float)(redCoeffs [i]);
					float greenVolume = (float)(greenCoeffs [i]);

					// Blue shifts the harmonic number, and the (int) cast truncates toward zero:
					// blue 0 gives -3, 0.5 gives 0 and 1 gives +2. For example, at i = 4 with blue
					// 0.9, 1.5 truncates to 1 and the harmonic becomes 6.
					float redHarmonic = (float)(i + 1) + (int)(blueCoeffs [i] * 5.0 - 3.0);
					float greenHarmonic = (float)(i + 1) + (int)(blueCoeffs [i] * 5.0 - 3.0);

					// Volume falls as 1/harmonic. A harmonic of 0 makes this division non-finite,
					// but the range check that follows sets both values to 0.
					redVolume /= redHarmonic;
					greenVolume /= greenHarmonic;

					if (redHarmonic < 1.0f || redHarmonic > harmonics)
					{
						redHarmonic = redVolume = 0.0f;
					}

					if (greenHarmonic < 1.0f || greenHarmonic > harmonics)
					{
						greenHarmonic = greenVolume = 0.0f;
					}

					// The random phase fraction becomes a start position measured in table
					// samples.
					float redPhaseOffset = phaseOffsets [0] [i] * bufferSize;
					float greenPhaseOffset = phaseOffsets [1] [i] * bufferSize;

					for (uint t = 0; t < bufferThree [0].Length; t++)
					{
						int redPosition = (int)redPhaseOffset;
						float redFrac = redPhaseOffset - redPosition;
						float redInvFrac = 1 - redFrac;
						float redZ1 = sineTable [redPosition];
						float redZ2 = sineTable [redPosition + 1];
						float redData = redZ1 * redInvFrac + redZ2 * redFrac;

						bufferThree [0] [t] += redData * redVolume;

						int greenPosition = (int)greenPhaseOffset;
						float greenFrac = greenPhaseOffset - greenPosition;
						float greenInvFrac = 1 - greenFrac;
						float greenZ1 = sineTable [greenPosition];
						float greenZ2 = sineTable [greenPosition + 1];
						float greenData = greenZ1 * greenInvFrac + greenZ2 * greenFrac;

						bufferThree [1] [t] += greenData * greenVolume;

						// Advancing by the harmonic number each sample gives that many cycles per
						// 512 samples. Subtracting whole multiples of 512 keeps the position below
						// 512.
						redPhaseOffset += redHarmonic;
						redPhaseOffset -= ((int)(redPhaseOffset / bufferSize) * ImageSynth.bufferSize);

						greenPhaseOffset += greenHarmonic;
						greenPhaseOffset -= (int)(greenPhaseOffset / bufferSize) * ImageSynth.bufferSize;
					}
				}
			}

			// The newest pair moves to bufferOne and the pair just built to bufferTwo. The oldest
			// pair becomes bufferThree and is overwritten next time.
			float[][] temp = bufferOne;
			bufferOne = bufferTwo;
			bufferTwo = bufferThree;
			bufferThree = temp;

			WaveBasis s = new WaveBasis (bufferOne, bufferTwo);

			synthesisFps = 1.0f / (Time.time - actualSynthTime);
			actualSynthTime = Time.time;
			// This gives omega = 1 / (sampleRate · 2 · delta), so the crossfade lasts twice the
			// time since the previous call. With delta 0.1 s at 48000 Hz it spans 9600 frames.
			s.resetProgression (0.0f, 1.0f / (EnvironmentTuning.sampleRate / (1.0f / (delta * 2.0f))));

			// sMat1 is assigned only after the WaveBasis is complete, and process reads it once
			// per block.
			sMat1 = s;
		}

		public void setLatency (int newLatency)
		{
			latency = Mathf.NextPowerOfTwo (newLatency);
		}

		public PlayHead getPlayHead ()
		{
			return playHead;
		}

		public void setCutThreshold (float cutoffInDBs)
		{
			// The threshold is a linear amplitude, compared in process against each block's RMS.
			cutoffThreshold = System.Math.Abs (MathExt.dbToFraction (cutoffInDBs));
		}

		public Synthesis.Voice createVoice (int midiNote, float detuneInCents = 0f)
		{
			Voice v = new Voice (this);
			v.midiNote = midiNote;
			addVoice (v);
			numVoices++;
			return v;
		}

		public Synthesis.Voice createVoice ()
		{
			Voice v = new Voice (this);
			addVoice (v);
			numVoices++;
			return v;
		}


		public void addVoice (Synthesis.Voice newVoice)
		{
			// Voices of other types fail the cast and are ignored.
			Voice bufVoice = (newVoice as Voice);

			if (bufVoice != null)
			{
				List<Voice> newList = new List<Voice> (voices);
				newList.Add (bufVoice);
				this.voices = newList;
			}
		}

		public void removeVoice (Synthesis.Voice newVoice)
		{
			Voice bufVoice = (newVoice as Voice);

			if (bufVoice != null)
			{
				List<Voice> newList = new List<Voice> (voices);
				newList.Remove (bufVoice);
				this.voices = newList;
			}
		}

		public void addSequencer (SynthSequenceCallback<ImageSynth> cb)
		{
			List<SynthSequenceCallback<ImageSynth>> newList = new List<SynthSequenceCallback<ImageSynth>> (sequencers);
			newList.Add (cb);
			this.sequencers = newList;
		}

		public void removeSequencer (SynthSequenceCallback<ImageSynth> cb)
		{
			List<SynthSequenceCallback<ImageSynth>> newList = new List<SynthSequenceCallback<ImageSynth>> (sequencers);
			newList.Remove (cb);
			this.sequencers = newList;
		}

		void doSequencing (int nSamples)
		{
			var sqs = this.sequencers;

			for (int i = 0; i < sqs.Count; i++)
			{
				// Sequencers see the playhead at the start of the block. It advances by the block
				// length only after all of them have run.
				sqs [i].onSequenceCallback (this, this.playHead);
			}

			playHead.advance (nSamples);
		}

		public void process (float[] data, int nSampleFrames, int channels, bool channelIsEmpty)
		{
			doSequencing (nSampleFrames);

			WaveBasis s = this.sMat1;

			// Sequencing and the playhead keep running before the first table exists; only the
			// sound is skipped.
			if (s == null)
			{
				return;
			}

			float[]	aLeft = s.aLeft, bLeft = s.bLeft,
					aRight = s.aRight, bRight = s.bRight;

			envBuf.ensureSize (nSampleFrames);
			voiceBuf.ensureSize (nSampleFrames * channels);

			float v_n;
			float v_f, v_z1, v_z2, v_z;
			float v_left, v_right;

			int position;

			float[] vBuf = voiceBuf.getData ();
			float[] envArray = envBuf.getData ();

			int activeVoices = 0;

			foreach (Voice v in voices)
			{
				if (!v.enabled)
				{
					continue;
				}	

				activeVoices++;

				System.Array.Clear (vBuf, 0, vBuf.Length);

				v.adsr.processBatch2 (envArray, nSampleFrames);

				// This is the number of table positions per sample: 512 times frequency times
				// EnvironmentTuning.deltaT. With a deltaT of 1/44100, a 440 Hz voice steps about
				// 5.11 positions.
				float voicePhaseStep = ImageSynth.bufferSize * v.frequency * EnvironmentTuning.deltaT;

				foreach (Voice.Osc o in v.oscillators)
				{
					// Each oscillator starts from the block's crossfade phase, so every oscillator
					// of every voice follows the same blend within a block.
					float phase = s.phase;
					float omega = s.omega;

					float voiceOscPhase = o.phase;
					float voiceOscOmega = o.omega * voicePhaseStep;
					float volume = o.volume;

					for (int i = 0; i < data.Length; i += channels)
					{
						// If the next step would reach 1, the blend is pinned at 1 after this
						// frame, so the crossfade never goes past the new table.
						bool doCorrection = phase + omega >= 1.0f;

						position = (int)voiceOscPhase;
						v_f = voiceOscPhase - position;
						v_n = 1 - v_f;
						v_z1 = aLeft [position];
						v_z2 = aLeft [position + 1];
						v_z = v_z1 * v_n + v_z2 * v_f;
						v_z1 = bLeft [position];
						v_z2 = bLeft [position + 1];
						float o_1 = v_z1 * v_n + v_z2 * v_f;

						// Each table is interpolated linearly, then old (a) and new (b) are
						// blended by the crossfade phase.
						v_left = (v_z * (1.0f - phase) + o_1 * phase);

						v_z1 = aRight [position];
						v_z2 = aRight [position + 1];
						v_z = v_z1 * v_n + v_z2 * v_f;

						v_z1 = bRight [position];
						v_z2 = bRight [position + 1];
						float o_2 = v_z1 * v_n + v_z2 * v_f;

						v_right = (v_z * (1.0f - phase) + o_2 * phase);

						if (doCorrection)
						{
							phase = 1.0f;
							omega = 0.0f;
						}

						vBuf [i] += v_left * volume;
						vBuf [i + 1] += v_right * volume;

						voiceOscPhase += voiceOscOmega;
						voiceOscPhase -= (int)(voiceOscPhase / bufferSize) * ImageSynth.bufferSize;

						phase += omega;
					}

					// The phase is stored so the next block continues the waveform without a jump.
					o.phase = voiceOscPhase;
				}

				float rms = 0.0f;

				float tempVal = 0.0f;
				float voiceVolume = v.volume;

				for (int i = 0; i < nSampleFrames; i++)
				{
					// Envelope and voice volume are applied per frame, and the RMS is measured on
					// the left channel only.
					tempVal = vBuf [i * 2] * envArray [i] * voiceVolume;
					rms += tempVal * tempVal;
					data [i * 2] += tempVal;
					tempVal = vBuf [i * 2 + 1] * envArray [i] * voiceVolume;
					data [i * 2 + 1] += tempVal;
				}

				if (!v.dontKillOnSilence)
				{
					rms = Mathf.Sqrt (rms / nSampleFrames);

					// While below the threshold, the count of quiet frames grows, and the voice is
					// disabled once the count passes numSamplesToCut. Any block at or above the
					// threshold restarts the count.
					if (cutoffThreshold > rms)
					{
						v.timeSinceLastThreshold += nSampleFrames;

						if (v.timeSinceLastThreshold > numSamplesToCut)
							v.enabled = false;
					}
					else
					{
						v.timeSinceLastThreshold = 0;
					}
				}
			}

			// The shared crossfade advances once per block by the number of frames just mixed,
			// with the same clamp at 1 that each oscillator applied.
			s.phase += s.omega * nSampleFrames;

			if (s.phase >= 1.0f)
			{
				s.omega = 0.0f;
				s.phase = 1.0f;
			}

			numActiveVoices = activeVoices;
		}
	}
}
