/*
 * Abstract base for a musical piece: subclasses supply timing sequences per intensity and per-step
 * notes for chords and two melodies. Every constructed instance registers itself in a shared
 * static list that getPieces returns.
 */
using UnityEngine;
using Blunt.Synthesis;
using Blunt.Probability.Music;
using Blunt.ImageSignalTransforms;
using System.Collections.Generic;



namespace PiecePrefabs {
	public abstract class Piece {

		public string name;
		public string composer;

		public double signature;

		/* get contexts to chords at each intensity */
		public abstract TimeSequence[] getChordSequences(int intensity);

		public abstract TimeSequence[] getMelodyOneSequences(int intensity);

		public abstract TimeSequence[] getMelodyTwoSequences(int intensity);

		/* negotiate chord voices with the "light" */
		public abstract Sequencer<ImageSynth>.NoteInfo[] harmonizeChords (
			PlayHead ph,
			ColourComponent mood, 
			int rhythmIntensity,
			float intensity
		);

		/* melodyOne is less rythmic */
		public abstract Sequencer<FMSynth>.NoteInfo[] harmonizeMelodyOne(
			PlayHead ph,
			ColourComponent mood, 
			int rhythmIntensity,
			float intensity
		);



		/* melodyTwo is more rythmic*/
		public abstract Sequencer<FMSynth>.NoteInfo[] harmonizeMelodyTwo (
			PlayHead ph,
			ColourComponent mood, 
			int rhythmIntensity,
			float intensity
		);





		public Piece() {
			pieces.Add(this);

		}

		private static List<Piece> pieces = 
			new List<Piece>() ;

		public static List<Piece> getPieces() {
			// Writing Ping's static field forces Ping's static initializer to run, which
			// constructs its instance and so adds it to the list before the list is returned.
			hackC();
			return pieces;
		}

		public static void hackC() {
			Ping.hack = 1;
		}
	}
}
