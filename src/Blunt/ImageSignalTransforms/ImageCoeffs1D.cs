/*
 * Single-channel counterpart of ColourImageCoeffs1D: an intensity series plus a transform buffer
 * that ensureFreqSizes creates on first use. Both sizes pass through nextPowTwoInclusive, and
 * bufferSize reads back the size of the intensity container.
 */
using Lomont;

namespace Blunt.ImageSignalTransforms
{
	public class ImageCoeffs1D : ImageCoeffs
	{
		public CResizableContainer<double> intensity, ftIntensity;

		public ImageCoeffs1D ()
		{
			intensity = new CResizableContainer<double> ();
		}

		public void ensureTimeSizes (long size)
		{
			size = MathExt.nextPowTwoInclusive (size);
			intensity.ensureSize (size);
		}

		public void ensureFreqSizes (long size)
		{
			size = MathExt.nextPowTwoInclusive (size);

			if (ftIntensity == null)
			{
				ftIntensity = new CResizableContainer<double> ();
			}

			ftIntensity.ensureSize (size);
		}

		public long bufferSize {
			get { 
				return intensity.size ();
			}
			set {
				ensureTimeSizes (value);
			}
		}
	}
}
