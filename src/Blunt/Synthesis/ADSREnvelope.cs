/*
 * Envelope generator that writes gain values into a buffer. setADSR turns times into per-sample
 * multipliers and an attack length, then calls stop to return to Attack; release only raises a
 * flag that the next processing call acts on. processVCA ramps the attack exponentially from
 * attackStart, while processBatch (four lanes at a time) and processBatch2 ramp it linearly over
 * attackTime samples. All three then multiply by decayPole toward sustainLevel and by releasePole
 * toward zero.
 */
using UnityEngine;
using System;
using Mono.Simd;

using Blunt.Synthesis;

namespace Blunt.Synthesis {
	/// <summary>
	///     A generic ADSR envelope class
	/// </summary>
	public class ADSREnvelope {
		public enum Stage : int {
			Attack = 0,
			Decay = 1,
			Release = 2,
		};
	
		public bool shouldMoveToRelease;
		public bool didMoveToRelease;
	
		public int attackTime;
		public float reciprocalAttack;
		public float decayPole;
		public float releasePole;
		public float attackPole;
		public float sustainLevel;
		public float auxVol;
		public float vcaAttack;
		public float denormalFlush = EnvironmentTuning.denormalFlush;
		public float attackStart  = MathExt.dbToFraction (-64.0f);
		public int deltaSamples;
	
		public bool isVCA;
		public Stage stage;
		
		public int downSamplingRate = 1;
	
		public ADSREnvelope ()
		{
			auxVol = 1.0f;
			vcaAttack = attackStart;
			shouldMoveToRelease = didMoveToRelease = false;
		}
	
		public virtual void setADSR (float attackInMs, float decayInMs, float sustainLevelInDBs, float releaseInMs)
		{
			if (attackInMs < EnvironmentTuning.deltaT * 1000f)
				attackInMs = EnvironmentTuning.deltaT * 1000f;
			
			double fastDecayMinDecibel = MathExt.dbToFraction (-24.0f);
			double fastDecayMaxDecibel = MathExt.dbToFraction (-108.0f);
			double inverseDecayTimeInSamples;
			double inverseReleaseTimeInSamples;
			double inverseAttackTimeInSamples;
			
			// Times become sample counts at the reduced rate; a zero decay or release gives an
			// infinite reciprocal, so Math.Pow returns a pole of 0 and that stage drops at once.
			inverseDecayTimeInSamples = 1.0 / (decayInMs * 0.001 * EnvironmentTuning.sampleRate / downSamplingRate);
			inverseReleaseTimeInSamples = 1.0 / (releaseInMs * 0.001 * EnvironmentTuning.sampleRate / downSamplingRate);
			inverseAttackTimeInSamples = 1.0 / (attackInMs * 0.001 * EnvironmentTuning.sampleRate / downSamplingRate);
			
			float localDecayPole;
			float localReleasePole;
			
			// After N samples the pole has multiplied the level by fastDecayMinDecibel, so the
			// stage falls to the -24 dB fraction over its set time; for example 100 ms at 44100 Hz
			// and rate 1 gives N = 4410.
			localDecayPole = (float)( Math.Pow (fastDecayMinDecibel, inverseDecayTimeInSamples));
			localReleasePole = (float)( Math.Pow (fastDecayMinDecibel, inverseReleaseTimeInSamples));
			
			attackTime = (int)Math.Round(attackInMs * 0.001 * EnvironmentTuning.sampleRate / downSamplingRate);
			attackPole = (float)(Math.Pow (1.0 / fastDecayMaxDecibel, inverseAttackTimeInSamples));
			
			// Rounded down to a multiple of four for processBatch's four-lane steps: 443 becomes
			// 440, and 3 becomes 0 and is then raised to 4.
			attackTime -= (attackTime & 3);
			if (attackTime < 1)
				attackTime = 4;
			reciprocalAttack = 1f / attackTime;
			decayPole = localDecayPole;
			releasePole = localReleasePole;
			sustainLevel = MathExt.dbToFraction (sustainLevelInDBs);
			
			stop ();
		}
		
		public void release ()
		{
			shouldMoveToRelease = true;
			didMoveToRelease = false;
		}
		
		public virtual void stop ()
		{
			// For the exponential VCA attack auxVol starts at attackStart; otherwise it starts at
			// 1 - sustainLevel, full level measured above sustain.
			if(!isVCA)
				auxVol = 1f - sustainLevel;
			else
				auxVol = attackStart;
			stage = Stage.Attack;
			vcaAttack = attackStart;			
			deltaSamples = 0;
			shouldMoveToRelease = false;
			didMoveToRelease = false;
		}

		public void processVCA(float[] buffer, int numSamples)
		{
			float tempAux;
			int i;
			
			// Decay keeps auxVol relative to sustain while Release works on the absolute level, so
			// sustain is added back on the switch.
			if (shouldMoveToRelease && !didMoveToRelease) {
				didMoveToRelease = true;
				if (stage == Stage.Decay)
					auxVol += sustainLevel;
				stage = Stage.Release;
			}
			
			// Only every stride-th sample is written; the samples between keep their previous
			// contents.
			int stride = downSamplingRate;
			
			i = 0;
			tempAux = 0f;
			// A stage that ends mid-buffer changes stage, and the loop resumes the new stage at
			// the same index.
			do {
			switch (stage) {
				case Stage.Attack:
					tempAux = auxVol;
					while (i < numSamples) {
						// The level is checked before writing, so the sample where it passes 1
						// receives a decay value instead.
						if (tempAux > 1f) {
							stage = Stage.Decay;
							tempAux = 1f - sustainLevel;
							auxVol = 1f - sustainLevel;
							break;
						}
					
						buffer [i] = tempAux;
						tempAux *= attackPole;
						i += stride;
					}
					auxVol = tempAux;
					break;
				case Stage.Decay:
					tempAux = auxVol;
					float pole = decayPole;
					float sust = sustainLevel;
					while (i < numSamples) {
						tempAux *= pole;
						buffer [i] = tempAux + sust;
						i += stride;
					}
					// Values below denormalFlush are zeroed so later multiplications stay at exact
					// zero.
					if (denormalFlush > tempAux) {
						tempAux = 0f;
					}
					
					auxVol = tempAux;
					tempAux += sust;
					break;
				case Stage.Release:
					tempAux = auxVol;
					float pole2 = releasePole;
					while(i < numSamples) {
						tempAux *= pole2;
						buffer[i] = tempAux;
						i += stride;
					}
					if (denormalFlush > tempAux) {
						tempAux = 0f;
					}
					
					auxVol = tempAux;
					break;
				default:
					i = numSamples;
					break;
				}
			} while (i < numSamples);
		}
		
		public void processBatch(float[] buffer, int numSamples)
		{
			// auxVol holds the full output level here, sustain included.
			if (shouldMoveToRelease && !didMoveToRelease) {
				didMoveToRelease = true;
				stage = Stage.Release;
			}
			
			// Fraction of the attack already elapsed; deltaSamples is capped at attackTime, so
			// once the attack is done this is 1 and attTest puts every lane in the decay branch.
			float tempSamples = deltaSamples * reciprocalAttack;
			Vector4f attTest = new Vector4f(stage != Stage.Attack ? tempSamples - reciprocalAttack : 1f);
			Vector4f attAdder = new Vector4f (tempSamples, tempSamples + reciprocalAttack,
											  tempSamples + reciprocalAttack * 2f, tempSamples + reciprocalAttack * 3f);
			Vector4f attRecAdder = new Vector4f(reciprocalAttack*4.0f);
			
			Vector4f attDecTest = new Vector4f(0);
			Vector4f tempf4 = new Vector4f(0);
			
			float dp = stage == Stage.Release ? releasePole : decayPole;
			Vector4f sust = new Vector4f(stage == Stage.Release ? 0.0f : sustainLevel);
			
			// Each lane steps four samples per iteration, so the multiplier is dp to the fourth
			// and the lanes start at dp^0 to dp^3.
			Vector4f dpLocal = new Vector4f(dp * dp * dp * dp);
			Vector4f dpNew;
			
			float tempAux = auxVol;
			// If the ramp reaches 1 within this buffer, the decay part starts from full level.
			if (stage == Stage.Attack && tempSamples + numSamples * reciprocalAttack > 1.0f) {
				tempAux = 1.0f;
			}
			float tempAux2 = stage == Stage.Release ? tempAux : tempAux - sustainLevel;
			Vector4f tempAuxF = new Vector4f(tempAux2, tempAux2 * dp, tempAux2 * dp * dp, tempAux2 * dp * dp * dp);
			Vector4f denormalf = new Vector4f(EnvironmentTuning.denormalFlush);
			
			for(int i=0; i < numSamples; i+=4)
			{
				attDecTest = attTest.CompareNotLessEqual(attAdder);
				// Lanes whose ramp value is still below attTest output the ramp; the rest output
				// decay plus sustain.
				tempf4 = (attAdder & attDecTest) | attDecTest.AndNot(tempAuxF + sust);
				buffer.SetVector(tempf4, i);
				// Ramp lanes get a multiplier of 1, so the decay value waits at its start until
				// the ramp ends.
				dpNew = (attDecTest & Vector4f.One) | attDecTest.AndNot(dpLocal);
				
				attAdder += attRecAdder;
				tempAuxF = tempAuxF * dpNew;
				tempAuxF = tempAuxF & denormalf.CompareLessThan(tempAuxF);
			}
			
			attDecTest = attDecTest.AndNot(Vector4f.One);
			// The mask is inverted into 1 for decay lanes; if the last lane decayed, the attack is
			// over.
			if(attDecTest.W > 0f && stage == Stage.Attack)
			{
				stage = Stage.Decay;
			}
			auxVol = tempf4.W;
			deltaSamples += numSamples;
			deltaSamples = deltaSamples > attackTime ? attackTime : deltaSamples;
		}
		
		public void processBatch2(float[] buffer, int numSamples)
		{
			if (shouldMoveToRelease && !didMoveToRelease) {
				didMoveToRelease = true;
				if (stage == Stage.Decay)
					auxVol += sustainLevel;
				stage = Stage.Release;
			}

			int localDeltaSamples = deltaSamples;
			int localAttackTime = attackTime;
			int stride = downSamplingRate;
			
			float tempAux = 0f;
			
			int i = 0;
			
			do {
				switch (stage) {
				case Stage.Attack:
					float attTime = localAttackTime;
					if (attTime != 0f) {
						float recipAtt = reciprocalAttack;
						
						// The linear ramp resumes from the stored count: with attackTime 4 and
						// count 0 it writes 0, 0.25, 0.5, 0.75, then switches to Decay with auxVol
						// at 0.75 - sustainLevel, the level above sustain.
						tempAux = localDeltaSamples * recipAtt;
						while (i< numSamples) {
							
							buffer [i] = tempAux;
							
							localDeltaSamples++;
							if (localDeltaSamples >= attTime) {
								localDeltaSamples = 0;
								stage = Stage.Decay;
								i += stride;
								tempAux -= sustainLevel;
								break;
							}
							tempAux += recipAtt;
							i += stride;
						}
					} else {
						localDeltaSamples = 0;
						stage = Stage.Decay;
						tempAux = 1f;
					}
					
					auxVol = tempAux;
					deltaSamples = localDeltaSamples;
					break;
				case Stage.Decay:
					tempAux = auxVol;
					float pole = decayPole;
					float sust = sustainLevel;
					while (i < numSamples) {
						
						tempAux *= pole;
						buffer [i] = tempAux + sust;
						i += stride;
					}
					if (denormalFlush > tempAux) {
						tempAux = 0f;
					}
					
					auxVol = tempAux;
					tempAux += sust;
					break;
				case Stage.Release:
					tempAux = auxVol;
					float pole2 = releasePole;
					while(i < numSamples) {
						tempAux *= pole2;
						buffer[i] = tempAux;
						i += stride;
					}
					if (denormalFlush > tempAux) {
						tempAux = 0f;
					}
					
					auxVol = tempAux;
					break;
				default:
					i = numSamples;
					break;
				}
			} while (i < numSamples);
		}
	}
}
