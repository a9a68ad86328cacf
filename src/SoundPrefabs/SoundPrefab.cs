/*
 * Base for FM instruments: a voice buffer whose subclasses define each voice's operators through
 * initializeWithVoices.
 */
using UnityEngine;
using Blunt.Synthesis;

namespace SoundPrefabs {
	public abstract class SoundPrefab : VoiceBuffer<FMSynth.Voice> {

		public abstract void initializeWithVoices(int voices);

		
		public SoundPrefab(FMSynth s) : base(s)
		{
		}
	}
}
