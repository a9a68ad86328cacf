/*
 * Holds red, green and blue sample series and, on demand, buffers for their Fourier transforms.
 * Sizes pass through MathExt.nextPowTwoInclusive before the containers are grown. bufferSize
 * reports the red container's size, so it can read back differently from the value that was set.
 */
using Lomont;

namespace Blunt.ImageSignalTransforms
{
	public class ColourImageCoeffs1D : ImageCoeffs
	{
		public CResizableContainer<double> red, green, blue, ftRed, ftGreen, ftBlue;

		public ColourImageCoeffs1D ()
		{
			red = new CResizableContainer<double> ();
			green = new CResizableContainer<double> ();
			blue = new CResizableContainer<double> ();
		}

		public void ensureTimeSizes (long size)
		{
			size = MathExt.nextPowTwoInclusive (size);
			red.ensureSize (size);
			green.ensureSize (size);
			blue.ensureSize (size);
		}

		public void ensureFreqSizes (long size)
		{
			size = MathExt.nextPowTwoInclusive (size);

			// The three transform buffers are created together on first use, so checking ftRed
			// alone covers all three.
			if (ftRed == null)
			{
				ftRed = new CResizableContainer<double> ();
				ftGreen = new CResizableContainer<double> ();
				ftBlue = new CResizableContainer<double> ();
			}

			ftRed.ensureSize (size);
			ftGreen.ensureSize (size);
			ftBlue.ensureSize (size);
		}

		public long bufferSize {
			get { 
				return red.size ();
			}
			set {
				ensureTimeSizes (value);
			}
		}
	}
}
