/*
 * Unity audio callback that copies inspector fields into a Valve on every buffer, redesigning both
 * lowpass filters from rollOff, then processes the interleaved data in place.
 */
using UnityEngine;
using Blunt.Sound;

namespace Blunt.Sound
{
	public class ValveEffect : MonoBehaviour, MonoFilter
	{
		
		public float rollOff; // lpf
		public bool enabled;
		public float gain = 1f;
		public float mix = 1f;
		
		private Valve effect = new Valve();
		
		public FilterPlugin getFilter()
		{
			return this.effect;
		}
		
		public void OnAudioFilterRead(float[] data, int nChannels)
		{
			effect.lf.designLP(rollOff);
			effect.rf.designLP(rollOff);
			
			effect.gain = this.gain;
			effect.setMix(mix);
			effect.enable(enabled);
			effect.process(data,data.Length/nChannels, nChannels, false);
		}
	}
}
