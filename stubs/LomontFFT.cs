// Stand-in for the Lomont FFT class the game's scripts use: only FFT(data, forward) with the A/B
// convention, done with the FftSharp package.
using System;
using System.Numerics;

namespace Lomont
{
	public class LomontFFT
	{
		// Scaling: forward output times 1/n^((1-A)/2), inverse times 1/n^((1+A)/2).
		// Sign: the forward transform uses e^(2 pi i B jk/n), the inverse the opposite sign.
		public int A = 0, B = 1;

		// data holds n complex numbers as (re, im) pairs, n a power of two; transformed in place.
		public void FFT(double[] data, bool forward)
		{
			int n = data.Length / 2;
			bool negativeExponent = (forward ? B : -B) < 0;
			// FftSharp's forward transform uses the negative exponent; conjugating before and after
			// gives the positive one.
			double conj = negativeExponent ? 1 : -1;
			Complex[] c = new Complex[n];
			for (int i = 0; i < n; i++) c[i] = new Complex(data[2 * i], conj * data[2 * i + 1]);
			FftSharp.FFT.Forward(c);
			double scale = Math.Pow(n, forward ? -(1 - A) / 2.0 : -(1 + A) / 2.0);
			for (int i = 0; i < n; i++)
			{
				data[2 * i] = c[i].Real * scale;
				data[2 * i + 1] = conj * c[i].Imaginary * scale;
			}
		}
	}
}
