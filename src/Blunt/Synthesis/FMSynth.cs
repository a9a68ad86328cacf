/*
 * Renders a polyphonic synthesizer in which each voice is an ordered chain of operators:
 * phase-modulated sine oscillators, noise, state-variable filters, smoothed parameters and
 * per-note random constants. process cuts the host buffer into chunks of at most latency frames.
 * For each chunk it runs the sequencer callbacks and advances the play head, then runs every
 * enabled voice's operators in list order into two shared scratch buffers, one audible and one for
 * modulation. Each operator blends its result into what earlier operators left in its target
 * buffer, additively or multiplicatively, weighted by mix. Voice and sequencer lists are swapped
 * rather than edited, and voices that stay quiet disable themselves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mono.Simd;
using Blunt.Sound;
using Blunt.Synthesis.Filters;

namespace Blunt.Synthesis
{
	public class FMSynth : AudioConfiguration.AudioEventListener, SoundStage, Synthesizer, SequencingSynthesizer<FMSynth>
	{
		/// <summary>
		/// Operators run in the order they were added, so a modulator has to be added before the
		/// operator that should read it.
		/// </summary>
		public class Voice : Blunt.Synthesis.Voice
		{
			/// <summary>
			/// Which fields matter depends on kind; isModulator decides whether the result lands in
			/// the modulation buffer or in the voice output.
			/// </summary>
			public class Operator
			{
				public enum Kind
				{
					Noise, Sine, Filter, Parameter, RandomOffset
				}

				public enum Operation
				{
					Additive, Multiplicative
				}

				public enum FilterTypes
				{
					LP, HP, BP
				}

				public Kind kind = Kind.Sine;
				public Operation op = Operation.Additive;
				/// <summary>
				/// phase is in radians and omega in radians per sample; reset returns phase to
				/// phaseOffset.
				/// </summary>
				public float phase, phaseOffset, omega;
				public ADSREnvelope envelope;
				/// <summary>
				/// mix weights this operator's result against what is already in the buffer (1
				/// replaces it, 0 keeps it); pitchRelation multiplies the voice frequency in
				/// setPitch; modulationDepth is only read by filterBatch.
				/// </summary>
				public float volume, mix, pitchRelation, modulationDepth;
				/// <summary>
				/// Fixed operators keep their omega when setPitch runs.
				/// </summary>
				public bool isFixed = false, isModulator = false;
				
				//Used in noise
				public WhiteNoise noiseGenerator = new WhiteNoise();
				//Used in filters
				public SVFBiquad filter;
				public FilterTypes filterType;
				//Used in random offset
				public Func<float> randomizer;
				//Used in parameter
				public float currentParameterValue = 0;
				/// <summary>
				/// Ramp read by parameterBatch; the parameterSet methods replace it.
				/// </summary>
				public SmoothStep smoothStepFilter = SmoothStep.constant(0.0f);

				public Operator()
				{
					volume = 1.0f;
					envelope = new ADSREnvelope();
					envelope.setADSR(0, 0, 0, 0);
					kind = Kind.Sine;
					op = Operation.Additive;
					phaseOffset = phase = omega = 0.0f;
					pitchRelation = 1.0f;
					isFixed = false;
					isModulator = false;
					mix = 1.0f;
					currentParameterValue = 0.0f;
					modulationDepth = 0.0f;
				}

				/// <summary>
				/// Voice.play calls this for every operator. A RandomOffset operator must have a
				/// randomizer, because a fresh offset is drawn here. Zeroing z1 and z2 starts the
				/// filter with no memory of the previous note.
				/// </summary>
				public void reset()
				{
					envelope.stop();
					phase = phaseOffset;
					if(kind == Kind.RandomOffset)
						currentParameterValue = randomizer();
					filter.z1 = filter.z2 = 0.0f;
				}

				/// <summary>
				/// The new ramp starts from the value the operator last produced, so the output
				/// continues without a jump. An infinite or NaN goal leaves the running ramp
				/// untouched.
				/// </summary>
				public void parameterSetGoal(float goal, float timeInMs)
				{
					if(float.IsInfinity(goal) || float.IsNaN(goal))
					{
						return;
					}

					float currentValue = currentParameterValue;
					this.smoothStepFilter = SmoothStep.design(goal, timeInMs);
					this.smoothStepFilter.currentValue = this.smoothStepFilter.startingValue = currentValue;
				}

				/// <summary>
				/// Like parameterSetGoal but built with SmoothStep.constant, still anchored at the
				/// last produced value.
				/// </summary>
				public void parameterSetValue(float value)
				{
					float currentValue = currentParameterValue;
					this.smoothStepFilter = SmoothStep.constant(value);
					this.smoothStepFilter.currentValue = this.smoothStepFilter.startingValue = currentValue;
				}
			}

			public List<Operator> operators;
			public FMSynth hostSynth;

			/// <summary>
			/// dontKillOnSilence is false, so process may disable this voice once it has stayed
			/// below the cut threshold long enough.
			/// </summary>
			public Voice(FMSynth s) : base(s)
			{
				operators = new List<Operator>();
				hostSynth = s;
				dontKillOnSilence = false;
			}

			/// <summary>
			/// Only the envelopes change; the voice stays enabled until its output falls silent for
			/// long enough.
			/// </summary>
			public override void release()
			{
				foreach(Operator o in operators)
					o.envelope.release();
			}

			public override void stop()
			{
				enabled = false;
				foreach(Operator o in operators)
					o.envelope.stop();
			}

			/// <summary>
			/// enabled is cleared before operators are reset and set again last, so process, which
			/// skips disabled voices, does not render the voice while it is only partly reset.
			/// </summary>
			public override void play(float volumeInDBs)
			{
				enabled = false;
				volume = MathExt.dbToFraction(volumeInDBs);
				foreach(Operator o in operators)
					o.reset();
				timeAtPlay = (float)hostSynth.getPlayHead().timeInSeconds;
				timeSinceLastThreshold = 0;
				enabled = true;
			}

			/// <summary>
			/// Same as play(volumeInDBs) but keeps whatever volume the voice already has.
			/// </summary>
			public override void play()
			{
				enabled = false;
				foreach(Operator o in operators)
					o.reset();
				timeAtPlay = (float)hostSynth.getPlayHead().timeInSeconds;
				timeSinceLastThreshold = 0;
				enabled = true;
			}

			public Operator createAndAddOperator()
			{
				Operator op = new Operator();
				operators.Add(op);
				return op;
			}

			/// <summary>
			/// Fixed, so pitch changes leave it alone; its constant is redrawn from randomizer on
			/// every reset.
			/// </summary>
			public Operator createAndAddRandomOffset(Func<float> randomizer)
			{
				Operator op = new Operator();
				op.kind = Operator.Kind.RandomOffset;
				op.isFixed = true;
				op.randomizer = randomizer;
				operators.Add(op);
				return op;
			}

			/// <summary>
			/// Each call builds its own CheapRandom seeded with 0.
			/// </summary>
			public Operator createAndAddRandomOffset()
			{
				return createAndAddRandomOffset(new Utils.CheapRandom(0).random11);
			}

			/// <summary>
			/// With isVCA false, filterBatch reads this envelope as a cutoff sweep rather than
			/// multiplying it into the output.
			/// </summary>
			public Operator createAndAddFilter(Operator.FilterTypes filterType, float cutoff, float Q)
			{
				Operator op = new Operator();
				op.kind = Operator.Kind.Filter;
				op.filterType = filterType;
				op.isFixed = true;
				op.filter.design(cutoff, Q);

				op.envelope.isVCA = false;
				operators.Add(op);
				return op;
			}

			public Operator createAndAddParameter(float initialValue)
			{
				Operator op = new Operator();
				op.kind = Operator.Kind.Parameter;
				op.isFixed = true;
				operators.Add(op);
				op.parameterSetValue(initialValue);
				return op;
			}

			/// <summary>
			/// Example: 440 Hz at a 48000 Hz sample rate with pitchRelation 1 gives omega =
			/// 2π·440/48000 ≈ 0.0576 radians per sample; pitchRelation 2 doubles it.
			/// </summary>
			public override void setPitch(float freq)
			{
				foreach(Operator o in operators)
				{
					if(!o.isFixed)
						o.omega = (float)(o.pitchRelation*2.0*Math.PI*freq/EnvironmentTuning.sampleRate);
				}
			}
		}

		/// <summary>
		/// Linear amplitude compared against each chunk's RMS in process.
		/// </summary>
		private float cutoffThreshold;
		/// <summary>
		/// Samples a voice must stay below cutoffThreshold before process disables it.
		/// </summary>
		private int numSamplesToCut;
		public int numVoices, numActiveVoices, numActiveOperators;
		private int latency = 128;

		/// <summary>
		/// numSamplesToCut is a quarter second; at 44100 Hz, (int)44100/4 = 11025 samples.
		/// </summary>
		public FMSynth()
		{
			EnvironmentTuning.updateFields();
			setCutThreshold(-96.0f);
			numSamplesToCut = (int)EnvironmentTuning.sampleRate/4;
		}

		/// <summary>
		/// Both lists are replaced by new copies on every add or remove, so a loop already holding
		/// the old list keeps a list that does not change under it.
		/// </summary>
		List<Voice> voices = new List<Voice>();
		List<SynthSequenceCallback<FMSynth>> sequencers = new List<SynthSequenceCallback<FMSynth>>();

		public float denormalFlush = EnvironmentTuning.denormalFlush;
		/// <summary>
		/// Scales modulator samples into radians of phase offset in synthesizeBatch; a modulator
		/// sample of 0.5 shifts the carrier phase by 6.5 radians.
		/// </summary>
		public float fmIndex = 13;
		private PlayHead playHead = new PlayHead();

		/// <summary>
		/// Coefficients of the two-stage parabolic sine in synthesizeBatch.
		/// </summary>
		private Vector4f polyB = new Vector4f(1.2732395f);
		private Vector4f polyP = new Vector4f(0.225f);
		private Vector4f polyC = new Vector4f(-0.40528473f);

		/// <summary>
		/// Static, so every FMSynth instance uses these same three scratch buffers; process grows
		/// them to the chunk length.
		/// </summary>
		private static CResizableContainer<float> accumulatedVoiceBuffer = new CResizableContainer<float>();
		private static CResizableContainer<float> envelopeBuffer = new CResizableContainer<float>();
		private static CResizableContainer<float> modulatorBuffer = new CResizableContainer<float>();

		/// <summary>
		/// Rounded up to a power of two, e.g. 100 becomes 128; process uses it as the largest chunk
		/// it renders between sequencer calls.
		/// </summary>
		public void setLatency(int newLatency)
		{
			latency = Mathf.NextPowerOfTwo (newLatency);
		}

		
		public PlayHead getPlayHead()
		{
			return playHead;
		}

		/// <summary>
		/// Stored as an absolute linear amplitude so it can be compared directly with an RMS value.
		/// </summary>
		public void setCutThreshold(float cutoffInDBs)
		{
			cutoffThreshold = Math.Abs(MathExt.dbToFraction(cutoffInDBs));
		}

		/// <summary>
		/// detuneInCents is not read; the voice is registered at once.
		/// </summary>
		public Blunt.Synthesis.Voice createVoice(int midiNote, float detuneInCents = 0.0f)
		{
			Voice newVoice = new Voice(this);
			newVoice.midiNote = midiNote;
			addVoice(newVoice);
			numVoices++;
			return newVoice;
		}

		public Blunt.Synthesis.Voice createVoice()
		{
			Voice newVoice = new Voice(this);
			addVoice(newVoice);
			numVoices++;
			return newVoice;
		}

		/// <summary>
		/// Voices that are not FMSynth voices are ignored without error.
		/// </summary>
		public void addVoice(Blunt.Synthesis.Voice newVoice)
		{
			Voice derived = newVoice as Voice;
			if(derived != null)
			{
				List<Voice> newVoices = new List<Voice>(voices);
				newVoices.Add(derived);
				voices = newVoices;
			}
		}

		public void removeVoice(Blunt.Synthesis.Voice newVoice)
		{
			Voice derived = newVoice as Voice;
			if(derived != null)
			{
				List<Voice> newVoices = new List<Voice>(voices);
				newVoices.Remove(derived);
				voices = newVoices;
			}
		}

		public void addSequencer(SynthSequenceCallback<FMSynth> cb)
		{
			List<SynthSequenceCallback<FMSynth>> newSequencers = new List<SynthSequenceCallback<FMSynth>>(sequencers);
			newSequencers.Add(cb);
			sequencers = newSequencers;
		}

		public void removeSequencer(SynthSequenceCallback<FMSynth> cb)
		{
			List<SynthSequenceCallback<FMSynth>> newSequencers = new List<SynthSequenceCallback<FMSynth>>(sequencers);
			newSequencers.Remove(cb);
			sequencers = newSequencers;
		}

		/// <summary>
		/// Callbacks see the play head before it advances, so each one observes the start time of
		/// the chunk about to be rendered.
		/// </summary>
		private void doSequencing(int nSamples)
		{
			List<SynthSequenceCallback<FMSynth>> seqs = sequencers;
			for(int i = 0; i < seqs.Count; i++)
			{
				seqs[i].onSequenceCallback(this, playHead);
			}
			playHead.advance(nSamples);
		}

		/// <summary>
		/// data is interleaved with channels values per frame and is added to, not overwritten;
		/// each voice's mono output goes to the first two channels of every frame.
		/// </summary>
		public void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty)
		{
			int pos = 0, end = 0;
			int numSamples = nSampleFrames * channels;
			// Example: 512 frames, 2 channels and latency 128 give numSamples 1024 and chunks of
			// 256 interleaved values, so the loop below runs four times and the play head moves
			// 128 frames each time.
			int latencyFrames = Math.Min(nSampleFrames, latency);
			int latencySamples = latencyFrames * channels;

			accumulatedVoiceBuffer.ensureSize(latencyFrames);
			envelopeBuffer.ensureSize(latencyFrames);
			modulatorBuffer.ensureSize(latencyFrames);

			List<Voice> allVoices = voices;

			do
			{
				doSequencing(latencyFrames);
				bool hadMod = false;

				// The last chunk is clipped to the buffer end, while operators still fill
				// latencyFrames values into the scratch buffers.
				end = pos+latencySamples;
				int diff = numSamples-end;
				if(diff < 0)
				{
					end += diff;
				}


				for(int i = 0; i < allVoices.Count; i++)
				{
					Voice v = allVoices[i];

					if(v == null)
					{
						Debug.Log("Null voice in FMSynth.List!!");
						continue;
					}

					if(!v.enabled)
					{
						continue;
					}

					// Both scratch buffers start each voice at zero, so the first operator in a
					// chain blends into silence.
					accumulatedVoiceBuffer.clearRange(0, latencyFrames);

					float[] synthOutput = accumulatedVoiceBuffer.getData();
					float[] modulatorOutput = modulatorBuffer.getData();
					Array.Clear(modulatorOutput, 0, latencyFrames);

					List<Voice.Operator> ops = v.operators;
					for(int j = 0; j < ops.Count; j++)
					{
						Voice.Operator o = ops[j];
						// Sine and noise output is blended into whichever buffer this picks; a
						// filter reads the audible buffer as its input, even when it writes to the
						// modulation buffer.
						float[] outputBuffer = o.isModulator ? modulatorOutput : synthOutput;
						switch(o.kind)
						{
							case Voice.Operator.Kind.Sine:
								synthesizeBatch(o, modulatorOutput, outputBuffer, latencyFrames);
								break;
							case Voice.Operator.Kind.Filter:
								filterBatch(o, synthOutput, modulatorOutput, outputBuffer, latencyFrames);
								break;
							case Voice.Operator.Kind.Parameter:
								parameterBatch(o, outputBuffer, latencyFrames);
								break;
							case Voice.Operator.Kind.Noise:
								noiseBatch(o, outputBuffer, latencyFrames);
								break;
							case Voice.Operator.Kind.RandomOffset:
								randomOffsetBatch(o, outputBuffer, latencyFrames);
								break;
						}

						// The modulation buffer is cleared when a non-modulator follows
						// modulators. With operators M1, C1, M2, C2, C1 hears only M1 and C2 only
						// M2. Two modulators in a row stack, because the second sine reads the
						// buffer it writes into.
						if(o.isModulator)
						{
							hadMod = true;
						}
						else
						{
							if(hadMod)
							{
								Array.Clear(modulatorOutput, 0, latencyFrames);
							}
							hadMod = false;
						}
					}

					{
						// j counts frames within the chunk while vi walks the interleaved output.
						float sampleSum = 0.0f;
						int vi = pos;
						for(int j = 0; vi < end; j++)
						{
							float vol = synthOutput[j]*v.volume;
							sampleSum += vol*vol;

							data[vi] += vol;
							data[vi + 1] += vol;
							vi += channels;
						}
						// Example: the RMS of a quiet chunk is below cutoffThreshold, so
						// timeSinceLastThreshold grows by latencyFrames. After more than
						// numSamplesToCut such samples the voice is disabled, and one louder chunk
						// resets the count.
						if(!v.dontKillOnSilence)
						{
							sampleSum = (float)Math.Sqrt(sampleSum/latencyFrames);
							if(cutoffThreshold > sampleSum)
							{
								v.timeSinceLastThreshold += latencyFrames;
								if(v.timeSinceLastThreshold > numSamplesToCut)
								{
									v.enabled = false;
								}
							}
							else
							{
								v.timeSinceLastThreshold = 0;
							}
						}
					}
				}
				pos = end;
			} while(pos < numSamples);
		}

		/// <summary>
		/// Blends four lanes of uniform noise at a time into output, shaped by the same attack,
		/// decay, sustain and release envelope that synthesizeBatch computes.
		/// </summary>
		public void noiseBatch(Voice.Operator o, float[] output, int nSamples)
		{
			Vector4f result;
			Vector4f wnConstFix = new Vector4f(3.0f);
			Vector4f volume = new Vector4f(o.volume);

			uint[] counter = o.noiseGenerator.seed;
			// Each lane runs its own linear congruential sequence from one of the four seed words.
			Vector4ui seedSSE = new Vector4ui(counter[0], counter[1], counter[2], counter[3]);
			Vector4ui wnConstant1 = new Vector4ui(196314165);
			Vector4ui wnConstant2 = new Vector4ui(907633515);
			Vector4ui wnMask1 = new Vector4ui(0x40000000);
			// After the shift, keeping the 23 mantissa bits and OR-ing in the exponent of 2.0
			// makes the reinterpreted floats fall in [2, 4); subtracting 3 maps them to [-1, 1).
			Vector4ui wnMask2 = new Vector4ui(0x007FFFFF);
			Vector4ui tempu;

			ADSREnvelope e = o.envelope;
			float reversePole;
			float ap = e.reciprocalAttack;
			float s = e.deltaSamples*ap;

			// A pending release is applied once, at the start of a block, never mid-block.
			if(e.shouldMoveToRelease && !e.didMoveToRelease)
			{
				e.didMoveToRelease = true;
				//Force into release mode.
				e.stage = ADSREnvelope.Stage.Release;
			}

			// During attack aSlope is 1, so lanes whose linear ramp is still below 1 stay in
			// attack. In later stages it sits below the ramp, so no lane counts as attack.
			Vector4f aSlope = new Vector4f(e.stage != ADSREnvelope.Stage.Attack ? s-ap : 1.0f);
			Vector4f linSpace = new Vector4f(s, s+ap, s+ap*2, s+ap*3);
			Vector4f step = new Vector4f(ap*4);
			Vector4f attackMask = Vector4f.Zero;
			Vector4f envelope = Vector4f.Zero;
			//Release
			reversePole = e.stage == ADSREnvelope.Stage.Release ? e.releasePole : e.decayPole;
			//Sustain
			Vector4f sustain = new Vector4f(e.stage == ADSREnvelope.Stage.Release ? 0.0f : e.sustainLevel);
			Vector4f dsr = new Vector4f(reversePole*reversePole*reversePole*reversePole);
			Vector4f adsr;
			//Decay
			float auxVol = e.auxVol;
			// If the attack ends inside this block, decay starts from full level instead of the
			// level stored from the last block.
			if(e.stage == ADSREnvelope.Stage.Attack && s + (nSamples * ap) > 1.0f)
			{
				auxVol = 1.0f;
			}
			// Decay heads toward sustainLevel by decaying the distance above it; release decays
			// the whole level toward zero.
			float init = e.stage == ADSREnvelope.Stage.Release ? auxVol : auxVol-e.sustainLevel;
			Vector4f decayInit = new Vector4f(init, init*reversePole, init*reversePole*reversePole, init*reversePole*reversePole*reversePole);

			Vector4f existing;
			Vector4f operationMultSelector = SimdExt.vNoBits;
			if(o.op == Voice.Operator.Operation.Multiplicative)
			{
				operationMultSelector = SimdExt.vAllBits;
			}
			Vector4f pass;
			Vector4f mix = new Vector4f(o.mix);
			Vector4f r_mix = new Vector4f(1.0f - o.mix);
			Vector4f one = SimdExt.vOne;
			Vector4f flushed = new Vector4f(EnvironmentTuning.denormalFlush);

			for(int i = 0; i < nSamples; i += 4)
			{
				existing = output.GetVector(i);

				//Generate noise
				seedSSE = seedSSE*wnConstant1 + wnConstant2;
				tempu = VectorOperations.ArithmeticRightShift(seedSSE, 9);
				tempu = tempu & wnMask2 | wnMask1;
				result = (Vector4f)tempu - wnConstFix;

				//Attack
				attackMask = VectorOperations.CompareNotLessEqual(aSlope, linSpace);
				// Attack lanes take the linear ramp; other lanes take the decaying distance plus
				// sustain. Example: attackTime 100 and deltaSamples 96 give ramps 0.96 to 0.99,
				// and the next four lanes switch to decay.
				envelope = linSpace & attackMask | VectorOperations.AndNot(attackMask, decayInit + sustain);
				adsr = attackMask & one | VectorOperations.AndNot(attackMask, dsr);
				linSpace += step;
				decayInit *= adsr;

				//Denormal
				decayInit &= VectorOperations.CompareLessThan(flushed, decayInit);

				//Mix
				pass = existing & operationMultSelector | VectorOperations.AndNot(operationMultSelector, one);
				// Multiplicative mode multiplies by the existing sample. Additive mode with mix
				// 0.5 gives half the new value plus half the existing sample.
				result = result * pass * mix * envelope * volume + existing * r_mix;
				output.SetVector(result, i);
			}

			// counter refers to the generator's own seed array, so writing the final lane states
			// back continues the sequences next block.
			counter[0] = seedSSE.X;
			counter[1] = seedSSE.Y;
			counter[2] = seedSSE.Z;
			counter[3] = seedSSE.W;

			// Lanes that left attack now hold 1.0; if the last lane did, the envelope moves on to
			// decay.
			attackMask = VectorOperations.AndNot(attackMask, Vector4f.One);
			if(attackMask.W > 0.0f && e.stage == ADSREnvelope.Stage.Attack)
			{
				e.stage = ADSREnvelope.Stage.Decay;
			}

			// The last lane's level seeds the next block, and deltaSamples is clamped at
			// attackTime so the attack ramp stays finished.
			e.auxVol = envelope.W;
			e.deltaSamples += nSamples;
			e.deltaSamples = e.deltaSamples > e.attackTime ? e.attackTime : e.deltaSamples;
		}

		/// <summary>
		/// Blends the constant drawn at reset into every sample, using the same mix rule as the
		/// other operators.
		/// </summary>
		public void randomOffsetBatch(Voice.Operator o, float[] output, int nSamples)
		{
			Vector4f volume = new Vector4f(o.volume);
			Vector4f result;
			Vector4f offset = new Vector4f(o.currentParameterValue);
			Vector4f existing;
			Vector4f operationMultSelector = SimdExt.vNoBits;
			if(o.op == Voice.Operator.Operation.Multiplicative)
			{
				operationMultSelector = SimdExt.vAllBits;
			}
			Vector4f pass;
			Vector4f mix = new Vector4f(o.mix);
			Vector4f r_mix = new Vector4f(1.0f - o.mix);
			Vector4f one = SimdExt.vOne;

			for(int i = 0; i < nSamples; i += 4)
			{
				existing = output.GetVector(i);
				pass = existing & operationMultSelector | VectorOperations.AndNot(operationMultSelector, one);
				result = offset * pass * mix * volume + existing * r_mix;
				output.SetVector(result, i);
			}
		}

		/// <summary>
		/// Blends a linear ramp from the start value toward goal into output and stores the last
		/// value in currentParameterValue, which the next block and the parameterSet methods start
		/// from.
		/// </summary>
		public void parameterBatch(Voice.Operator o, float[] output, int nSamples)
		{
			SmoothStep filter = o.smoothStepFilter;
			// If the stored parameter value changed outside the ramp, the ramp restarts from it.
			if(filter.currentValue != o.currentParameterValue)
			{
				filter.currentValue = filter.startingValue = o.currentParameterValue;
			}

			Vector4f volume = new Vector4f(o.volume);
			Vector4f progress = new Vector4f();
			Vector4f value = new Vector4f();
			Vector4f result;
			// Lanes hold consecutive sample times since the ramp began. Example: omega 0.01 and
			// deltaSamples 98 give progress 0.98, 0.99, 1, 1.
			Vector4f time = new Vector4f(filter.deltaSamples, filter.deltaSamples + 1, filter.deltaSamples + 2, filter.deltaSamples + 3);
			Vector4f omega = new Vector4f(filter.omega);
			Vector4f goal = new Vector4f(filter.goal);
			Vector4f start = new Vector4f(filter.startingValue);
			Vector4f existing;
			Vector4f operationMultSelector = SimdExt.vNoBits;
			if(o.op == Voice.Operator.Operation.Multiplicative)
			{
				operationMultSelector = SimdExt.vAllBits;
			}
			Vector4f pass;
			Vector4f mix = new Vector4f(o.mix);
			Vector4f r_mix = new Vector4f(1.0f - o.mix);
			Vector4f one = SimdExt.vOne;
			Vector4f four = new Vector4f(4.0f);

			for(int i = 0; i < nSamples; i += 4)
			{
				existing = output.GetVector(i);
				//Interpolate towards the goal
				progress = VectorOperations.Min(time * omega, one);
				value = goal * progress + start * (one - progress);
				time += four;
				//Mix
				pass = existing & operationMultSelector | VectorOperations.AndNot(operationMultSelector, one);
				result = value * pass * mix * volume + existing * r_mix;
				output.SetVector(result, i);
			}

			filter.deltaSamples += nSamples;
			// Past the end of the ramp, deltaSamples is pinned near 1/omega, so progress stays at
			// 1.
			if(filter.deltaSamples * filter.omega > 1.0f)
			{
				filter.deltaSamples = Mathf.RoundToInt(1.0f / filter.omega);
			}
			filter.currentValue = value.W;
			o.currentParameterValue = filter.currentValue;
		}

		/// <summary>
		/// Runs a state-variable filter over input one sample at a time. Its cutoff is moved per
		/// sample by the modulation buffer plus the operator envelope scaled by modAdd, and the
		/// lowpass, bandpass or highpass output is blended into output.
		/// </summary>
		public void filterBatch(Voice.Operator o, float[] input, float[] mod, float[] output, int nSamples)
		{
			// Envelope depth of the cutoff sweep: the log of 1/normalizedFrequency converted by
			// vLN2Rec, times modulationDepth.
			Vector4f modAdd = new Vector4f(Mathf.Log(1.0f/o.filter.normalizedFrequency))*SimdExt.vLN2Rec;
			modAdd *= new Vector4f(o.modulationDepth);

			Vector4f RdivQ = new Vector4f(1.0f/o.filter.Q);
			Vector4f c = SimdExt.vOne;
			Vector4f r0 = new Vector4f(0.0200033f);
			Vector4f r1 = new Vector4f(0.31755f);
			Vector4f modVect;
			Vector4f temp;
			Vector4f tempSquared;
			Vector4ui tempu;

			Vector4f w = new Vector4f(o.filter.normalizedFrequency) * SimdExt.vPi;

			// The modulation value is floored at -126 before it is turned into a power of two
			// below.
			Vector4f threshA = new Vector4f(-126.0f);
			Vector4f threshB = new Vector4f(126.942696f);
			Vector4f floatToIntr = new Vector4f(8388608.0f);

			float[] ramp = envelopeBuffer.getData();
			// The envelope is rendered into the static envelopeBuffer and read back as the cutoff
			// sweep.
			o.envelope.processBatch(ramp, nSamples);

			Vector4f selectLowpass = SimdExt.vNoBits;
			Vector4f selectHighpass = SimdExt.vNoBits;
			Vector4f selectBandpass = SimdExt.vNoBits;

			if(o.filterType == Voice.Operator.FilterTypes.LP)
			{
				selectLowpass = SimdExt.vAllBits;
			}
			else if(o.filterType == Voice.Operator.FilterTypes.HP)
			{
				selectHighpass = SimdExt.vAllBits;
			}
			else
			{
				selectBandpass = SimdExt.vAllBits;
			}

			// The three arrays first hold per-lane coefficients; the scalar loop below then
			// overwrites them with the lowpass, bandpass and highpass results.
			float[] alpha = new float[4];
			float[] c1 = new float[4];
			float[] d1 = new float[4];

			float z1 = o.filter.z1;
			float z2 = o.filter.z2;

			float a0, out0, m, n;
			Vector4f dry = Vector4f.Zero;
			Vector4f operationMultSelector = SimdExt.vNoBits;
			if(o.op == Voice.Operator.Operation.Multiplicative)
			{
				operationMultSelector = SimdExt.vAllBits;
			}
			Vector4f pass;
			Vector4f mix = new Vector4f(o.mix);
			Vector4f r_mix = new Vector4f(1.0f - o.mix);
			Vector4f volume = new Vector4f(o.volume);

			input[0] += 1e-11f;
			for(int i = 0; i < nSamples; i += 4)
			{
				//Modulate the cutoff freq.
				modVect = VectorOperations.Max(mod.GetVector(i), threshA);
				modVect += ramp.GetVector(i)*modAdd;
				// Offsetting and scaling by 2^23 forms an integer that, read as float bits,
				// approximates a power of two of the modulation value.
				modVect = (modVect + threshB) * floatToIntr;

				//Build the exponent from the float bits
				tempu = (Vector4ui)new Vector4i((int)modVect.X, (int)modVect.Y, (int)modVect.Z, (int)modVect.W);
				// The power of two multiplies the base cutoff times π, giving the modulated
				// frequency term.
				temp = (Vector4f)tempu * w;
				tempSquared = temp*temp;

				// temp becomes the per-sample gain coefficient, and alpha the normaliser 1/(g·(g +
				// 1/Q) + 1).
				temp = ((tempSquared*r0 + r1)*tempSquared + c)*temp;
				d1.SetVector(temp, 0);
				modVect = temp + RdivQ;
				c1.SetVector(modVect, 0);
				//Calculate filter coefficient
				modVect = c / (temp*modVect + c);
				alpha.SetVector(modVect, 0);

				dry = input.GetVector(i);

				// z1 and z2 carry from sample to sample, so this part runs serially per lane;
				// output can be the same array as input because dry was read first.
				for(int k = 0; k < 4; k++)
				{
					a0 = d1[k];
					out0 = (input[i+k] - c1[k] * z1 - z2)*alpha[k];
					m = z1 + a0*out0;
					n = z2 + a0*m;
					z1 += 2.0f*a0*out0;
					z2 += 2.0f*a0*m;
					d1[k] = n;
					c1[k] = m;
					alpha[k] = out0;
				}

				// Exactly one select mask has all bits set, so temp holds a single filter
				// response.
				temp = d1.GetVector(0) & selectLowpass;
				pass = dry & operationMultSelector | VectorOperations.AndNot(operationMultSelector, c);
				temp |= c1.GetVector(0) & selectBandpass;
				temp |= alpha.GetVector(0) & selectHighpass;
				temp = temp * pass * mix * volume + dry * r_mix;

				output.SetVector(temp, i);
			}

			o.filter.z1 = z1;
			o.filter.z2 = z2;
		}

		/// <summary>
		/// Produces a sine at omega whose phase is offset by the modulation buffer times fmIndex,
		/// then applies the envelope and blends into output as noiseBatch does.
		/// </summary>
		public void synthesizeBatch(Voice.Operator o, float[] mod, float[] output, int nSamples)
		{
			/*
			 * Our output is a four wide vector, each popping the next sample
			 *     for the contiguous linear array.
			 * The phase is reduced by rounding the product of phase and
			 * inverse two pi to whole turns, then shifted by pi.
			 * The sine is a parabola, using the sign mask for the bipolar flip.
			 * 
			 * At this point, we have a true lut free bipolar Sin generator.
			 */

			Vector4f mask = SimdExt.vSignMask;

			// Four consecutive phases, advanced by omegaStep every iteration.
			Vector4f phaseVec = new Vector4f(o.phase, o.phase+o.omega, o.phase+o.omega*2.0f, o.phase+o.omega*3.0f); 
			Vector4f tempVec = Vector4f.Zero;
			Vector4f numTurns = Vector4f.Pi;
			Vector4f omegaStep = new Vector4f(o.omega*4);
		
			Vector4f volume = new Vector4f(o.volume);
			Vector4f pi2r = SimdExt.vPiTwoRec;
			Vector4f pi2 = SimdExt.vPiTwo;
			Vector4f res;
			Vector4f fm = new Vector4f(fmIndex);
			Vector4f one = SimdExt.vOne;
			Vector4f sixty4 = new Vector4f(64);

			ADSREnvelope e = o.envelope;
			float reversePole;
			float ap = o.envelope.reciprocalAttack;
			float s = e.deltaSamples*ap;

			if(e.shouldMoveToRelease && !e.didMoveToRelease)
			{
				e.didMoveToRelease = true;
				//Force into release mode.
				e.stage = ADSREnvelope.Stage.Release;
			}

			Vector4f aSlope = new Vector4f(e.stage != ADSREnvelope.Stage.Attack ? s-ap : 1.0f);
			Vector4f linSpace = new Vector4f(s, s+ap, s+ap*2, s+ap*3);
			Vector4f step = new Vector4f(ap*4);
			Vector4f attackMask = Vector4f.Zero;
			Vector4f envelope = Vector4f.Zero;
			//Release
			reversePole = e.stage == ADSREnvelope.Stage.Release ? e.releasePole : e.decayPole;
			//Sustain
			Vector4f sustain = new Vector4f(e.stage == ADSREnvelope.Stage.Release ? 0.0f : e.sustainLevel);
			Vector4f dsr = new Vector4f(reversePole*reversePole*reversePole*reversePole);
			Vector4f adsr;
			//Decay
			float auxVol = e.auxVol;
			if(e.stage == ADSREnvelope.Stage.Attack && s + (nSamples * ap) > 1.0f)
			{
				auxVol = 1.0f;
			}
			float init = e.stage == ADSREnvelope.Stage.Release ? auxVol : auxVol-e.sustainLevel;
			// Lane k of decayInit starts at init·pole^k, so each lane is one sample further along
			// the exponential decay.
			Vector4f decayTemp = new Vector4f(1, reversePole, reversePole*reversePole, reversePole*reversePole*reversePole);
			Vector4f decayInit = new Vector4f(init)*decayTemp;

			Vector4f existing;
			Vector4f operationMultSelector = SimdExt.vNoBits;
			if(o.op == Voice.Operator.Operation.Multiplicative)
			{
				operationMultSelector = SimdExt.vAllBits;
			}
			Vector4f resultRaw;
			Vector4f pass;
			Vector4f mix = new Vector4f(o.mix);
			Vector4f r_mix = new Vector4f(1.0f - o.mix);
			Vector4f flushed = new Vector4f(EnvironmentTuning.denormalFlush);

			for(int i = 0; i < nSamples; i += 4)
			{
				//Generate phase
				tempVec = phaseVec + mod.GetVector(i)*fm;
				//Reduce
				res = pi2r*tempVec;
				// Adding 64 before truncating makes the cast round down for phases as low as -64
				// turns, leaving a remainder in [0, 2π) before the π shift.
				res += sixty4;
				res = new Vector4f((int)res.X, (int)res.Y, (int)res.Z, (int)res.W);
				res -= sixty4;
				res = tempVec-(res*pi2);
				//Normalize
				res -= numTurns;
				//Synthesize
				resultRaw = polyB*res + polyC*res*(res & mask);
				//Advance phase
				phaseVec += omegaStep;
				//Do polynomial
				resultRaw = polyP*(resultRaw*(resultRaw & mask) - resultRaw) + resultRaw;

				existing = output.GetVector(i);

				//Attack
				attackMask = VectorOperations.CompareNotLessEqual(aSlope, linSpace);
				envelope = linSpace & attackMask | VectorOperations.AndNot(attackMask, decayInit + sustain);
				adsr = attackMask & one | VectorOperations.AndNot(attackMask, dsr);
				linSpace += step;
				decayInit *= adsr;

				//Denormal
				decayInit &= VectorOperations.CompareLessThan(flushed, decayInit);

				//Mix
				pass = existing & operationMultSelector | VectorOperations.AndNot(operationMultSelector, one);
				// Same mix rule as the other operators: multiplicative mode multiplies by the
				// existing sample, and r_mix keeps part of the old content.
				resultRaw = resultRaw * pass * mix * envelope * volume + existing * r_mix;
				output.SetVector(resultRaw, i);
			}

			//Normalize phase
			o.phase += nSamples*o.omega;
			// The phase is brought back inside one turn, keeping it small so float precision holds
			// over long notes.
			o.phase -= (int)(MathExt.fPiTwoRec*o.phase)*MathExt.fPiTwo;

			attackMask = VectorOperations.AndNot(attackMask, Vector4f.One);
			// If the last lane has left attack, the envelope continues in decay from the next
			// block on.
			if(e.stage == ADSREnvelope.Stage.Attack && attackMask.W > 0.0f)
			{
				e.stage = ADSREnvelope.Stage.Decay;
			}

			e.auxVol = envelope.W;
			e.deltaSamples += nSamples;
			e.deltaSamples = e.deltaSamples > e.attackTime ? e.attackTime : e.deltaSamples;
		}

		public void integerPhaseWrap()
		{
		}
	}
}
