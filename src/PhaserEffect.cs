/*
 * Phaser component: each audio callback copies the clamped inspector fields into a nested Phaser,
 * which runs six first-order allpass stages per channel with feedback and adds the result to the
 * dry signal in place. A sine LFO per channel sweeps the allpass coefficient, and left and right
 * have separate settings.
 */
using UnityEngine;
using Blunt.Synthesis;
using Blunt.Sound;

public class PhaserEffect : MonoBehaviour
{
	public float ldmin;
	public float ldmax;
	public float lfeedback;
	public float llfoFreq;

	public float rdmin;
	public float rdmax;
	public float rfeedback;
	public float rlfoFreq;

	public bool isEnabled;
	public float depth;
	
	private Phaser effect;

	public class Phaser : SoundStage
	{
		const int numFilters = 6;
		public float depth;
		
		public AllPassData[] ap = new AllPassData[]{new AllPassData(), new AllPassData()};
		
		public void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty)
		{
			if(channelIsEmpty){ return; }		
			
			float p, dmin;
			
			for(int samp = 0; samp < nSampleFrames*channels; samp+=channels)
			{
				// Only the first two channels are processed, ap[0] for left and ap[1] for right;
				// mono uses ap[0] alone.
				for(int chan=0; chan < 2 && chan < channels; chan++)
				{
					p = data[samp + chan];
					// The sine is mapped to 0..1 between dmin and dmax: dmin 0.1, dmax 0.3 and sin
					// 0 give 0.2.
					dmin = ap[chan].dmin + (ap[chan].dmax - ap[chan].dmin)*(Mathf.Sin(ap[chan].lfoPhase)+1f)*0.5f;
					
	                        	ap[chan].lfoPhase += ap[chan].lfoOmega;
	                        	if (ap[chan].lfoPhase > 2.0*Mathf.PI)
	                        	{
	                            		ap[chan].lfoPhase -= 2.0f*Mathf.PI;
	                        	}
	                        
	                        	float input = p + ap[chan].state * ap[chan].feedback;
	
					for(int i=numFilters-1; i >= 0; i--)
					{
				    		// Same coefficient for all six stages, recomputed every sample; 0.2
				    		// gives 0.8/1.2 ≈ 0.667.
				    		ap[chan].a1[i] = (1.0f - dmin) / (1.0f + dmin);
				        	float temp = input * -ap[chan].a1[i] + ap[chan].zm1[i];
				        	ap[chan].zm1[i] = temp * ap[chan].a1[i] + input;
				        	input = temp;
					}
					ap[chan].state = input;
					data[samp + chan] = p+input*depth;
				}
			}
		}
		
		public class AllPassData
		{
			public float dmin;
			public float dmax;
			public float feedback;
			public float lfoPhase;
			public float lfoOmega;
			public float state;
			
			public float[] zm1 = new float[numFilters];
			public float[] a1  = new float[numFilters];
		}

	}

	void Awake()
	{
		onAudioLoad();
	}

	void onAudioLoad()
	{
		effect = new Phaser();
	}
	
	public void applyChanges()
	{
		effect.ap[0].dmin = Mathf.Clamp01(ldmin) * 0.5f;
		effect.ap[0].dmax = Mathf.Clamp01(ldmax) * 0.5f;
		// Feedback stays below 0.99, and dmin and dmax within 0..0.5.
		effect.ap[0].feedback = Mathf.Clamp01(lfeedback) * 0.99f;
		// lfoOmega is the phase step added each sample, wrapped at 2π.
		effect.ap[0].lfoOmega = llfoFreq * EnvironmentTuning.hzToRads;
		
		effect.ap[1].dmin = Mathf.Clamp01(rdmin) * 0.5f;
		effect.ap[1].dmax = Mathf.Clamp01(rdmax) * 0.5f;
		effect.ap[1].feedback = Mathf.Clamp01(rfeedback) * 0.99f;
		effect.ap[1].lfoOmega = rlfoFreq * EnvironmentTuning.hzToRads;
		
		effect.depth = Mathf.Clamp01(depth);
	}
	
	public void OnAudioFilterRead(float[] data, int nChannels)
	{
		// effect exists only after Awake.
		if(isEnabled && effect != null)
		{
			applyChanges();
			effect.process(data, data.Length/nChannels, nChannels, false);
		}
	}
		
}
