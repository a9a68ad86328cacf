/*
 * Stereo soft-clipping stage with a wet/dry mix. Each frame is lowpassed by one-pole filters,
 * amplified, clipped on the positive side only by atan, scaled down, and passed through a 5 Hz
 * DC-blocking highpass. Filter memories live in lf.z1, rf.z1 and the dc fields and are written
 * back after each buffer, so successive calls form one continuous stream.
 */
using UnityEngine;
using System;
using Blunt.Synthesis;
using Blunt.Synthesis.Filters;
using Blunt.Sound;

namespace Blunt.Sound
{
	public class Valve : SoundStage, FilterPlugin
	{
		float mix;
				
		public float gain;
		public OnePole lf = new OnePole();
		public OnePole rf = new OnePole();
		
		private float dclz1f = 0f;
		private float dcrz1f = 0f;
		
		// dcfilter coefficients
		private float dcb1f = (float)Math.Exp(-2.0 * Math.PI * (5/44100.0));
		private float dca0f = 1f - (float)Math.Exp(-2.0 * Math.PI * (5/44100.0));
		
		public bool enabled = false;
		
		public float currentGain;
		
		public void enable(bool doEnable)
		{
			enabled = doEnable;
		}
		
		public void setMix(float _mix)
		{
			mix = Mathf.Clamp01(_mix);
		}
		
		public void calculateCoefficients()
		{
			
		}
		
		public void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty)
		{
			// When disabled, the buffer is left untouched and no filter state advances.
			if(!enabled){ return; } // bypass
			
			int buffLen = nSampleFrames*channels;
			
			float l,r,l2,r2;
			
			float outz1 = lf.z1;
			float outz1r = rf.z1;
			
			// Both channels use lf's coefficients; rf only contributes its stored state.
			float a0 = lf.a0;
			float b1 = lf.b1;
			
			float lztemp = dclz1f;
			float rztemp = dcrz1f;
			
			// Output scaling grows with gain: gain 10 gives q 4, so a clipped peak, always below
			// π/2, ends under about 0.39.
			float q = (2f+gain/5f);
			float qr = 1f/q;
			// Mono reads and writes its one channel as both sides.
			int right = channels > 1 ? 1 : 0;
			
			for(int j=0; j < buffLen; j+= channels)
			{
				l = data[j];
				r = data[j+right];
				
				outz1 = l*a0 + outz1*b1;
				outz1r = r*a0 + outz1r*b1;
				
				l2 = outz1*gain;
				r2= outz1r*gain;
				
				/* asymmetrical tunnels */
				l2 = l2 >0f? (float)Math.Atan(l2):l2;
				r2 = r2 >0f? (float)Math.Atan(r2):r2;
				
				l2 *= qr;
				r2 *= qr;
				
				// Tracks the slow average; subtracting it removes the offset that one-sided
				// clipping creates.
				lztemp = l2 *dca0f + lztemp *dcb1f;
				rztemp = r2 *dca0f + rztemp *dcb1f;
				
				data[j] = (l2 - lztemp)*mix + l*(1-mix);
				data[j+right] = (r2 - rztemp)*mix + r*(1-mix);
			}
			
			lf.z1 = outz1;
			rf.z1 = outz1r;
			
			dclz1f = lztemp;
			dcrz1f = rztemp;
		}
	}
}
