using System;
using Mono.Simd;

namespace Blunt
{
	public class SimdExt
	{
		// SIMD extensions.
		public static Vector4f vSignMask = composeFrom( 0x7FFFFFFFu );
		/// <summary>
		/// composeFrom keeps the bit pattern, so these masks are meant for bitwise operations, not
		/// arithmetic.
		/// </summary>
		public static Vector4f vSignBit = composeFrom( 0x80000000u );
	
		public static Vector4f vExponentMask = composeFrom( 0x7F800000 );
	
		/// <summary>
		/// All bits set. Read as a float this is NaN, so use it only in bitwise operations.
		/// </summary>
		public static Vector4f vAllBits = composeFrom( -1 );
		public static Vector4f vNoBits = composeFrom( 0 );
	
		//Trigonometry theorems.
		public static Vector4f vPiTwo = new Vector4f( (float)( Math.PI * 2 ) );
		public static Vector4f vPiRec = new Vector4f( 1f / (float)Math.PI );
		public static Vector4f vPiTwoRec = new Vector4f( 1f / (float)( Math.PI * 2 ) );
		public static Vector4f vOne = new Vector4f( 1.0f );
		public static Vector4f vPi = new Vector4f( (float)Math.PI );
	
		//Calculus.
		public static Vector4f	vLN2 = new Vector4f( (float)Math.Log( 2 ) );
		public static Vector4f	vLN2Rec = new Vector4f( (float)( 1 / Math.Log( 2 ) ) );
	
		//Composing incremental patterns, mostly for making the code legible.
		public static Vector4f composeFrom( UInt32 input )
		{
			// GetBytes and ToSingle use the same byte order, so the bits survive on any platform.
			// The value is copied into all four lanes.
			return new Vector4f( BitConverter.ToSingle( BitConverter.GetBytes( input ), 0 ) );
		}
	
		public static Vector4f composeFrom( Int32 input )
		{
			return new Vector4f( BitConverter.ToSingle( BitConverter.GetBytes( input ), 0 ) );
		}

		//Static methods.
		public Vector4f bitNot( Vector4f input ) // Bit not
		{
			return VectorOperations.AndNot( input, vAllBits ); // Note how a bit not can be achieved by preceding the bit and with the negation operator!
		}
	};
}
