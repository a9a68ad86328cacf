using UnityEngine;

using Blunt.Sound;
using Blunt.Synthesis.Filters;

public class FilterEffect : MonoBehaviour
{
	/// <summary>
	/// State-variable filter whose high, band and low outputs are mixed together. Samples are read
	/// interleaved with a stride of the channel count, and svfs holds two filters, so at most two
	/// channels are supported.
	/// </summary>
	public class Filter : SoundStage
	{
		// Variables
		public SVFBiquad [ ] svfs = { new SVFBiquad(), new SVFBiquad() };
	
		public float	hpMix;
		public float	bpMix;
		public float	lpMix;
		public float	depth;
	
		// Methods
		public void process( float [ ] data, int nSampleFrames, int channels, bool channelIsEmpty )
		{
			if ( channelIsEmpty == true )
			{
				return;
			}
		
			float z1, z2, f, g, r;
			float x, yt, yb, yd;
			float dry = 0;
			float wet = depth;
			// depth 0 passes the input through unchanged. Example: depth 0.25 gives 0.25 *
			// filtered + 0.75 * input.
			float notWet = 1 - depth;
		
			for ( int q = 0; q < channels; q++ )
			{
				z1 = svfs[ q ].z1;
				z2 = svfs[ q ].z2;
				f = svfs[ q ].f;
				g = svfs[ q ].g;
				r = svfs[ q ].r;
			
				for ( int i = 0; i < nSampleFrames; i++ )
				{
					x = data[ i * channels + q ]; // Current stage audio sample.
					yt = ( x - r * z1 - z2 ) * g; // y_high.
					yb = z1 + f * yt; // y_bandpass.
					yd = z2 + f * yb; // y_lowpass.
					z1 += 2 * f * yt; // next_state_of_z1.
					z2 += 2 * f * yb; // next_state_of_z2.
				
					// Mix the filter responses.
					dry = yt * hpMix + yb * bpMix + yd * lpMix;
					data[ i * channels + q ] = ( dry * wet + x * notWet ); // x* pure over dry for input/output.
				}
			
				// Only the state is written back. f, g and r stay as design left them.
				svfs[ q ].z1 = z1;
				svfs[ q ].z2 = z2;
			}
		}
	};
		
	public float cutoff;
	public float Q;
	public	float		hpMix;
	public	float		lpMix;
	public	float		bpMix;
	public	bool		isEnabled;
	public	float		depth;
	Filter effect;

	// Methods
	// Here you re-calc the coefs based on the new UI parameters
	public void applyChanges()
	{
		effect.svfs[ 0 ].design( cutoff, Q );
		effect.svfs[ 1 ].design( cutoff, Q );
		effect.hpMix = Mathf.Clamp01( hpMix );
		effect.bpMix = Mathf.Clamp01( bpMix );
		effect.lpMix = Mathf.Clamp01( lpMix );
		effect.depth = Mathf.Clamp01( depth );
	}

	void Awake()
	{
		onAudioLoad();
	}

	void onAudioLoad()
	{
		// Created in Awake. Until then effect is null, and the audio callback skips processing.
		effect = new Filter();
	}

	public void OnAudioFilterRead(float [] data, int nChannels)
	{
		if ( isEnabled && effect != null )
		{
			// Runs on every audio block, so inspector changes take effect on the next block.
			applyChanges();
			// Unity interleaves the channels, so the frame count is the buffer length divided by
			// the channel count.
			effect.process( data, data.Length / nChannels, nChannels, false );
		}
	}
}
