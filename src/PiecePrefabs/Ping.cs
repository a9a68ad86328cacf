/*
 * Defines one concrete piece whose instance is created by a static field and registered through
 * the Piece constructor. Its timing sequences gain entries as intensity rises. The chord
 * harmonizer picks from per-colour chord tables using bar parity and half the beat count, while
 * the two melodies return single notes chosen by colour or beat position.
 */
using UnityEngine;
using Blunt.Synthesis;
using Blunt.ImageSignalTransforms;
using Blunt.Probability.Music;
using NoteInfo = Blunt.Synthesis.Sequencer<Blunt.Synthesis.ImageSynth>.NoteInfo;

namespace PiecePrefabs {
	class Ping : Piece {

		/// <summary>
		/// Created when Ping's statics initialize, which Piece.getPieces triggers; the Piece
		/// constructor then adds it to the shared list, and the private constructor keeps it the
		/// only instance created here.
		/// </summary>
		private static Ping register = new Ping();

		/// <summary>
		/// Shared level for every chord note and for the melody-one note; melody two uses its own
		/// -7.
		/// </summary>
		const float volume = -9;

		/// <summary>
		/// Indexed by harmonizeChords as (bars&amp;1)*2 + (beats&gt;&gt;1), which gives 0–3 when
		/// beats is 0–3, so this table and blueChords each hold four entries.
		/// </summary>
		public NoteInfo[][] redChords = new NoteInfo[][] {
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.C,3), 
					volume,2), //C3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.E,3), 
					volume,2), //E3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.G,3), 
					volume,2) //G3
			},
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.A,2), 
					volume,2), //A2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.C,3), 
					volume,2), //C3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.E,3), 
					volume,2) //E3
			},
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.F,2), 
					volume,2), //F2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.A,2), 
					volume,2), //A2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.C,3), 
					volume,2) //C3
			},
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.G,2), 
					volume,2), //G2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.B,2), 
					volume,2), //B2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.D,3), 
					volume,2) //D3
			}
		};

		/// <summary>
		/// Uses the same indexing as redChords; its third and fourth chords have four notes, so
		/// callers cannot assume three-note chords.
		/// </summary>
		public NoteInfo[][] blueChords = new NoteInfo[][] {
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.A,2), 
					volume,2), //A2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.C,3), 
					volume,2), //C3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.E,3), 
					volume,2) //E3
			},
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.E,2), 
					volume,2), //E2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.GSharp,3), 
					volume,2), //GSharp3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.B,2), 
					volume,2) //B2
			},
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.F,2), 
					volume,2), //F2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.A,2), 
					volume,2), //A2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.C,3), 
					volume,2), //C3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.E,3), 
					volume,2) //E3
			},
			new NoteInfo[] {
	
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.G,2), 
					volume,2), //G2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.B,2), 
					volume,2), //B2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.D,3), 
					volume,2), //D3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.F,3), 
					volume,2) //F3
			}
		};

		/// <summary>
		/// Holds only three chords, because the green branch indexes with bar+(beat&amp;bar), which
		/// yields 0 on even bars and 1 or 2 on odd bars.
		/// </summary>
		public NoteInfo[][] greenChords = new NoteInfo[][] {
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.F,2), 
					volume,2), //F2
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.C,3), 
					volume,2), //C3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.E,3), 
					volume,2)  //E3
			},
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.C,3), 
					volume,2), //C3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.F,3), 
					volume,2), //F3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.G,3), 
					volume,2) //G3

			},
			new NoteInfo[] {
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.C,3), 
					volume,2), //C3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.D,3), 
					volume,2), //D3
				new NoteInfo(EnvironmentTuning.pitchFromComposite(EnvironmentTuning.Pitch.G,3), 
					volume,2) //G3
			}
		};

		private Ping() {
			this.name = "Ping";
			this.composer="Janus Solvato";
		}

		/* get the number sequence of a sound that has the specified intensity*/
		public override TimeSequence[] getChordSequences(int intensity) {

			// Anything below 1, including negative intensity, gets the sparsest single-entry
			// sequence, and each higher band adds entries.
			if(intensity < 1)
			{
				return new TimeSequence[] {
					new TimeSequence (
						new double[] { 0 },
						PlayHead.createTimeOffset(2,0,0,0f),
						1,8
					),
				}; 
			}
			else if(intensity < 3)
			{
				return new TimeSequence[] {
					new TimeSequence (
						new double[] { 0,4 },
						PlayHead.createTimeOffset(2,0,0,0f),
						1,8
					),
				}; 
			} 
			else if(intensity < 5)
			{
				return new TimeSequence[] {
					new TimeSequence (
						new double[] { 0,4,2 },
						PlayHead.createTimeOffset(2,0,0,0f),
						1,8
					),
				}; 
			} 
			else
			{
				// The top band also changes the time offset from (2,0,0) to (0,2,0) while keeping
				// the trailing 1,8 arguments.
				return new TimeSequence[] {
					new TimeSequence (
				   		new double[] { 0,2,2,2 },
				   		PlayHead.createTimeOffset(0,2,0,0f),
				   		1,8
					),
				}; 
			}


		}

		public override TimeSequence[] getMelodyOneSequences(int intensity) {
			
			// Only two bands: below 3 gives one entry, anything else gives two.
			if(intensity < 3)
			{
				return new TimeSequence[] {
					new TimeSequence (
						new double[] { 1.5 },
						PlayHead.createTimeOffset(1,0,0,0f),
						1,0
					),
				}; 
			}
			else
			{
				return new TimeSequence[] {
					new TimeSequence (
						new double[] { 1.5,2 },
						PlayHead.createTimeOffset(1,0,0,0f),
						1,0
					),
				}; 
			}

		}

		public override TimeSequence[] getMelodyTwoSequences(int intensity) {

			// Bands split at 2 and 4, ending in the four-entry pattern used at intensity 4 and
			// above.
			if(intensity < 2)
			{
				return new TimeSequence[] {
					new TimeSequence (
						new double[] { 0 },
						PlayHead.createTimeOffset(1,0,0,0f),
						1,4
					),
				}; 
			}
			else if(intensity < 4)
			{
				return new TimeSequence[] {
					new TimeSequence (
						new double[] { 0,2 },
						PlayHead.createTimeOffset(1,0,0,0f),
						1,4
					),
				}; 
			}
			else
			{
				return new TimeSequence[] {
					new TimeSequence (
						new double[] { 0,1,1,1 },
						PlayHead.createTimeOffset(1,0,0,0f),
						1,4
					),
				}; 
			}


		}

		public override Sequencer<ImageSynth>.NoteInfo[] harmonizeChords (
			PlayHead ph,
			ColourComponent mood, 
			int rhythmIntensity,
			float lightIntensity)
		{
			//the sequece length of this is 8 bars, but we don't need to consider that, except maybe we could change the harmony after 4

			//chord progression time!
			int bar = (ph.bars&1);
			int beat = (ph.beats >> 1);
			// Example: bars=3, beats=2 gives bar=1, beat=1, index=3, which is the G–B–D chord for
			// red; bars=4, beats=1 gives bar=0, beat=0, index=0.
			int index = ((bar << 1) + beat);

			switch(mood) {
				case ColourComponent.Red:
				{
					return redChords[index];
				}
				case ColourComponent.Green:
				{
					// Even bars always give 0; on odd bars, beat 0 gives 1 and beat 1 gives 2, so
					// bars=5, beats=3 gives 1+(1&1)=2.
					return greenChords[bar+(beat&bar)];
				}
				case ColourComponent.Blue:
				{

					return blueChords[index];
				}			
			}
			// Moods other than Red, Green and Blue fall through to here and produce no chord.
			return null;
		}


		public override Sequencer<FMSynth>.NoteInfo[] harmonizeMelodyOne(
			PlayHead ph,
			ColourComponent mood, 
			int rhythmIntensity,
			float intensity
		) {
			// Ignores the play head and both intensities: Blue gives A4 and every other mood gives
			// G4, always as one note with third argument 0.5f.
			EnvironmentTuning.Pitch p = (mood == ColourComponent.Blue) ? 
				EnvironmentTuning.Pitch.A : EnvironmentTuning.Pitch.G;

			return new Sequencer<FMSynth>.NoteInfo[] {
				new Sequencer<FMSynth>.NoteInfo(EnvironmentTuning.pitchFromComposite(p,4), volume, 0.5f)
			};
		}

		public override Sequencer<FMSynth>.NoteInfo[] harmonizeMelodyTwo (
			PlayHead ph,
			ColourComponent mood, 
			int rhythmIntensity,
			float intensity
		) {

			// A rhythm intensity of exactly 0 yields no note; negative values still produce one.
			if(rhythmIntensity == 0)
				return null;

			// Beats 0 or 1 give D5 and any later beat gives C5; for example, beats=3 gives 3>>1=1,
			// so C5.
			EnvironmentTuning.Pitch p = (ph.beats >> 1 == 0) ? 
			                             EnvironmentTuning.Pitch.D : 
			                            	EnvironmentTuning.Pitch.C;

			return new Sequencer<FMSynth>.NoteInfo[] {
				new Sequencer<FMSynth>.NoteInfo(EnvironmentTuning.pitchFromComposite(p,5), -7, 0.5f)
			};
		}		

		/// <summary>
		/// Piece.hackC writes this field so that the access triggers Ping's static initialization,
		/// including the creation of register.
		/// </summary>
		public static int hack = 0;


	}	
}
