using UnityEngine;
using System;
using System.Linq;


namespace Blunt
{
	class CHighScore
	{
		/// <summary>
		/// Scores are stored in PlayerPrefs as "Playername"+i and "Playerscore"+i, with i from 0 up
		/// to this count minus one.
		/// </summary>
		private static int maxScoresToKeepTrackOf = 5;

		//Class containing all the needed information
		public class PlayerEntry : IComparable
		{
			public string	playerName = string.Empty;
			public int		score;

			public PlayerEntry(string name, int highscore)
			{
				playerName = name;
				score = highscore;
			}

			public PlayerEntry()
			{
				playerName = string.Empty;
				score = -1;
			}

			/// <summary>
			/// Orders by score only. Array.Sort is not stable, so entries with equal scores may
			/// swap places.
			/// </summary>
			public int CompareTo(object obj)
			{
				if ( obj == null ) return 1;

				var otherPlayerEntry = obj as PlayerEntry;

				if ( otherPlayerEntry != null )
					return this.score.CompareTo( otherPlayerEntry.score );
				else
					throw new ArgumentException("Object is not a PlayerEntry");
			}
		}

		public static void submitScore( PlayerEntry entry )
		{
			//Get all old scores
			PlayerEntry[] lastScores = getScores();

			// One extra slot holds the new entry next to the stored ones.
			PlayerEntry[] newScores = new PlayerEntry[lastScores.Length + 1];

			for( int i = 0; i < lastScores.Length; ++i )
			{
				//clone the content, otherwise we run into referencing-trouble
				newScores[i] = new PlayerEntry();
				newScores[i].playerName = lastScores[i].playerName;
				newScores[i].score = lastScores[i].score;
			}

			newScores[lastScores.Length] = new PlayerEntry();

			// Copied, so sorting never touches the caller's entry.
			newScores[lastScores.Length].playerName = entry.playerName;
			newScores[lastScores.Length].score = entry.score;

			//sort scores
			Array.Sort( newScores );

			//sorting gives you the lowest score as first entry, we need it the other way around..
			Array.Reverse( newScores );

			//write newScores back to the playerPrefs
			writeScores( newScores );
		}

		public static PlayerEntry[] getScores()
		{
			// Always returns this many entries. Keys that were never set come back as an empty
			// name and score 0.
			PlayerEntry[] entries = new PlayerEntry[maxScoresToKeepTrackOf];

			for( int i = 0; i < maxScoresToKeepTrackOf; ++i )
			{
				entries[i] = new PlayerEntry();

				entries[i].playerName	= PlayerPrefs.GetString("Playername" + i);
				entries[i].score		= PlayerPrefs.GetInt("Playerscore" + i);
			}

			//give it back
			return entries;
		}

		private static void writeScores( PlayerEntry[] entries )
		{
			// If we have enough, just write them back, the rest of the PlayerPrefs containers will not be reachable anyway. No need to wipe.
			for ( int i = 0; i < maxScoresToKeepTrackOf || i < entries.Length; ++i )
			{
				PlayerPrefs.SetString("Playername" + i, entries[i].playerName);
				PlayerPrefs.SetInt("Playerscore" + i, entries[i].score );
			}

			PlayerPrefs.Save();
		}

		public static void wipeHighscore()
		{
			// Resets every slot to the same values an unset key returns.
			for( int i = 0; i < maxScoresToKeepTrackOf; ++i )
			{
				PlayerPrefs.SetString("Playername" + i, string.Empty);
				PlayerPrefs.SetInt("Playerscore" + i, 0 );
			}

			PlayerPrefs.Save();
		}
	}
}
