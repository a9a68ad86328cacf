/*
 * Collects static float and double helpers for audio parameter work: precomputed constants,
 * comparisons by magnitude, decibel conversions, clamping, and mapping between a 0..1 position and
 * linear or exponential ranges in the nested scale classes.
 */
using System;
using UnityEngine;

namespace Blunt
{
	//Extensions for mathematics.
	public class MathExt
	{
		//Here are some pre-calculated values.
		public static float fPiTwoRec = 1 / ( Mathf.PI * 2 );
		public static float fPiTwo = Mathf.PI * 2;
		public static float fPiHalf = 0.5f * Mathf.PI;
	
		public static float fLN2 = (float)Math.Log( 2 );
	
		//Various utility functions.
		public static float AbsMax( float a, float b )
		{
			// Compares squares so the value with the larger magnitude is returned with its sign,
			// e.g. AbsMax(-3, 2) gives -3.
			return ( a * a > b * b ? a : b );
		}

		public static float	AbsMaxAbs( float a, float b )
		{
			// Returns the squared magnitude: AbsMaxAbs(-3, 2) gives 9.
			a *= a;
			b *= b;
		
			return ( a > b ? a : b );
		}
	
		public static double AbsMaxAbs( double a, double b )
		{
			a *= a;
			b *= b;
		
			return ( a > b ? a : b );
		}
	
		public static int	nextPowTwoInclusive( int value )
		{
			// A power of two is returned unchanged, otherwise the next higher one, so 5 gives 8.
			return ( Mathf.IsPowerOfTwo( value ) ) ? value : Mathf.NextPowerOfTwo( value );
		}
	
		public static long nextPowTwoInclusive( long value )
		{
			return ( Mathf.IsPowerOfTwo( (int)value ) ) ? value : Mathf.NextPowerOfTwo( (int)value );
		}
	
		// Sanitation
		public static float sanitize01( float val )
		{
			// Infinity and NaN map to 0 rather than to a range end, so positive infinity gives 0,
			// not 1.
			if ( float.IsInfinity( val ) || float.IsNaN( val ) )
				return 0;
		
			return Mathf.Clamp01( val );
		}

		public static double AbsMax( double a, double b )
		{
			return ( a * a > b * b ? a : b );
		}
	
		public static float fractionToDB( float val )
		{
			// Converts an amplitude ratio to decibels: 0.5 gives about -6.02 dB, and 1 gives 0 dB.
			return 20 * Mathf.Log10( val );
		}
	
		public static float dbToFraction( float dBs )
		{
			return Mathf.Pow( 10, dBs / 20 );
		}
	
		public static double fractionToDB( double val )
		{
			return 20 * Math.Log10( val );
		}
	
		public static double dbToFraction( double dBs )
		{
			return Math.Pow( 10, dBs / 20 );
		}
	
		public static double confineTo( double val, double min, double max )
		{
			// Clamps to [min, max]; if min exceeds max, min wins because Max is applied last.
			return Math.Max( Math.Min( val, max ), min );
		}

		public static int confineTo( int val, int min, int max )
		{
			return Math.Max( Math.Min( val, max ), min );
		}

		public static long confineTo( long val, long min, long max )
		{
			return Math.Max( Math.Min( val, max ), min );
		}
	
		public static uint min( uint v1, uint v2 )
		{
			return v1 > v2 ? v2 : v1;
		}
	
		public static uint max( uint v1, uint v2 )
		{
			return v1 < v2 ? v2 : v1;
		}
			
		// Some numerical representation transformations.
		public class UnityScale
		{
			public static float exp( float y, float _min, float _max )
			{
				// Maps a 0..1 position exponentially: with min 20 and max 20000, y 0.5 gives 20 *
				// 1000^0.5, about 632.
				return _min * Mathf.Pow( _max / _min, y );
			}
		
			public static double exp( double y, double _min, double _max )
			{
				return _min * Math.Pow( _max / _min, y );
			}
		
			// Transform a range to its position in its own range
			public class Inv
			{
				public static float exp( float y, float _min, float _max )
				{
					// Inverse of the exponential map: 632 in 20..20000 returns about 0.5.
					return (float)( Math.Log10( y / _min ) / Math.Log10( _max / _min ) );
				}
			
				public static float linear( float y, float _min, float _max )
				{
					return ( y - _min ) / ( _max - _min );
				}
			
				public static double exp( double y, double _min, double _max )
				{
					return Math.Log10( y / _min ) / Math.Log10( _max / _min );
				}
			
				public static double linear( double y, double _min, double _max )
				{
					return ( y - _min ) / ( _max - _min );
				}
			}
		}
	}
}
