using UnityEngine;

using Blunt.Synthesis;

namespace Blunt.Sound
{
	public class LimiterEffect : MonoBehaviour
	{
		// Variables.
		public	float				currentGain = 0;
		public	float				currentReductionInDBs = 0;
		public	float				limitingThreshold = 0.95f;
		public	float				release = 50;
		public	float				preGain = 1;
		Limiter						effect = new Limiter();
	
		// Methods.
		public void OnAudioFilterRead(float [] data, int nChannels)
		{
			effect.preGain = preGain;
			effect.release = release;
			effect.limitingThreshold = limitingThreshold;
			effect.process( data, data.Length / nChannels, nChannels, false );
		
			currentGain = effect.currentGain;
			// Example: a gain of 0.5 reads about -6 dB, and a gain of 1 reads 0 dB.
			currentReductionInDBs = MathExt.fractionToDB( currentGain );
		}
	}

	public class Limiter : SoundStage
	{
		// Variables.
		public	float				envelope = 0;
	
		public	float				preGain;
	
		public	float				currentGain;
	
		public	float				limitingThreshold = 0.95f;
	
		public	float				release = 50;
	
		// Methods.
		public void process( float [ ] data, int nSampleFrames, int channels, bool channelIsEmpty )
		{
			float currentVolOut;
			float newGain = 1;
			// The envelope carries over between blocks through the envelope field.
			float localEnv = envelope;
			// Per-frame decay factor, so the envelope falls by a factor of e every sampleRate *
			// release frames.
			float releaseBit = Mathf.Exp( -1f / ( EnvironmentTuning.sampleRate * release ) );
			// Mono reads and writes its one channel as both sides.
			int right = channels > 1 ? 1 : 0;

			for ( int i = 0, l = nSampleFrames * channels; i < l; i += channels )
			{
				float smpl1 = data[ i ];
				float smpl2 = data[ i + right ];

				// Peak of source
				currentVolOut = Mathf.Abs( MathExt.AbsMax( smpl1, smpl2 ) ) * preGain;

				newGain = 1;

				// Update local envelope
				if ( currentVolOut > limitingThreshold && currentVolOut > localEnv )
				{
					localEnv = currentVolOut;
				}

				// Decrease gain according to how far the current volume is over the threshold in amplitude
				if ( localEnv > limitingThreshold )
				{
					// Example: a threshold of 0.9 with envelope 1.8 gives a gain of 0.5.
					newGain = limitingThreshold / localEnv;
				}

				// Release envelope if not in limiting region
				if ( currentVolOut < limitingThreshold )
				{
					localEnv *= releaseBit;
				}

				data[ i ] = smpl1 * newGain * preGain;
				data[ i + right ] = smpl2 * newGain * preGain;
			}

			envelope = localEnv;
			// Holds only the gain of the block's last frame.
			currentGain = newGain;
		}
	}
}
