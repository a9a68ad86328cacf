/*
 * Reduces a row-major Color32 image to a 1D series by averaging a box of pixels for each
 * coefficient. Each box covers a band of pointSkip lines along the sampled axis and a window
 * across the other axis, whose size and place come from kernelSize and offsetAxis. The colour
 * overload keeps separate red, green and blue means in 0..1, and the other overload sums all three
 * channels into one intensity in 0..1. With swapAxis the bands run across columns from right to
 * left instead of down rows.
 */
using UnityEngine;

namespace Blunt.ImageSignalTransforms
{
	public class ColourBoxFilterKernel1D
	{
		/// <summary>
		/// kernelSize is a fraction of the sampled axis length, and offsetAxis places the window
		/// across the other axis.
		/// </summary>
		public struct BoxFilterSettings
		{
			public uint imageWidth;
			public uint imageHeight;

			public float offsetAxis;
			public bool swapAxis;
			public float kernelSize;
		}

		public ColourBoxFilterKernel1D ()
		{
		}

		public static void analyse (Color32[] image, ColourImageCoeffs1D coeffs, BoxFilterSettings settings)
		{
			uint numOfSamples = (uint)coeffs.bufferSize;

			uint axisSize = (settings.swapAxis ? settings.imageWidth : settings.imageHeight);
			uint inverseAxisSize = (settings.swapAxis ? settings.imageHeight : settings.imageWidth);
			// The kernel is at least one pixel: a 480-pixel axis with kernelSize 0.1 gives 48.
			uint actualKernelSize = System.Math.Max (1, (uint)(axisSize * settings.kernelSize));
			// This is integer division, so lines left over at the end are never read. A 480-pixel
			// axis with 64 samples gives 7 lines per band and skips the last 32.
			uint pointSkip = axisSize / numOfSamples;
			uint actualScanSize = MathExt.min (actualKernelSize, axisSize);

			uint rangeSize = (uint)System.Math.Max ((int)inverseAxisSize - (int)actualScanSize, 0);
			// The window slides over the room left once it is placed. With 100 pixels and a
			// 20-pixel window the room is 80, and offsetAxis -1, 0 and 1 give starts 0, 40 and 80.
			long inverseAxisStart = (long)System.Math.Round ((rangeSize * 0.5) + rangeSize * settings.offsetAxis * 0.5);
			// The start is clamped so that a kernel-sized window still ends inside the other axis.
			uint inverseAxisActualStart = (uint)MathExt.confineTo (inverseAxisStart, 0, inverseAxisSize - actualKernelSize);

			// Multiplying the sums by this turns them into means over the pixels in one box.
			double factor = 1.0 / (pointSkip * actualScanSize);

			for (uint i = 0; i < numOfSamples; i++)
			{
				double red = 0.0,
				green = 0.0,
				blue = 0.0;

				if (!settings.swapAxis)
				{
					for (uint j = 0; j < pointSkip; j++)
					{
						// The row is the band's line; adding the window column to row times
						// imageWidth gives the pixel index.
						uint baseInverseAxisSkip = (j + i * pointSkip) * settings.imageWidth;

						for (uint k = 0; k < actualScanSize; k++)
						{
							uint pointsToSkip = inverseAxisActualStart + k + baseInverseAxisSkip;

							red += image [pointsToSkip].r;
							green += image [pointsToSkip].g;
							blue += image [pointsToSkip].b;
						}
					}
				} else
				{
					for (uint j = 0; j < actualKernelSize; j++)
					{
						uint baseInverseAxisSkip = ((j + inverseAxisActualStart) * settings.imageWidth);

						for (uint k = 0; k < pointSkip; k++)
						{
							// Columns are read mirrored, so coefficient 0 reads the rightmost
							// band. In this branch the window selects rows, starting at
							// inverseAxisActualStart.
							uint invertJ = (settings.imageWidth - 1) - (k + (i * pointSkip));

							uint pointsToSkip = invertJ + baseInverseAxisSkip;

							red += image [pointsToSkip].r;
							green += image [pointsToSkip].g;
							blue += image [pointsToSkip].b;
						}
					}
				}


				// Dividing by 255 maps the 0..255 byte means to 0..1.
				coeffs.red [i] = factor * red / 255.0;
				coeffs.green [i] = factor * green / 255.0;
				coeffs.blue [i] = factor * blue / 255.0;
			}
		}

		public static void analyse (Color32[] image, ImageCoeffs1D coeffs, BoxFilterSettings settings)
		{
			uint numOfSamples = (uint)coeffs.bufferSize;

			uint axisSize = (settings.swapAxis ? settings.imageWidth : settings.imageHeight);
			uint inverseAxisSize = (settings.swapAxis ? settings.imageHeight : settings.imageWidth);
			uint actualKernelSize = System.Math.Max (1, (uint)(axisSize * settings.kernelSize));
			uint pointSkip = axisSize / numOfSamples;
			uint actualScanSize = MathExt.min (actualKernelSize, axisSize);

			// Unlike the colour overload, this start is placed over the whole axis. offsetAxis 0
			// starts the window at the middle pixel, and 1 goes past the end until the clamp below
			// pulls it back to inverseAxisSize - actualKernelSize.
			long inverseAxisStart = (long)System.Math.Round (inverseAxisSize * 0.5 + inverseAxisSize * settings.offsetAxis * 0.5);
			uint inverseAxisActualStart = (uint)MathExt.confineTo (inverseAxisStart, 0, inverseAxisSize - actualKernelSize);

			double factor = 1.0 / (pointSkip * actualScanSize);

			for (uint i = 0; i < numOfSamples; i++)
			{
				double value = 0.0;

				if (!settings.swapAxis)
				{
					for (uint j = 0; j < pointSkip; j++)
					{
						uint baseInverseAxisSkip = (j + i * pointSkip) * settings.imageWidth;

						for (uint k = 0; k < actualScanSize; k++)
						{
							uint pointsToSkip = inverseAxisActualStart + k + baseInverseAxisSkip;

							value += image [pointsToSkip].r +
							image [pointsToSkip].g +
							image [pointsToSkip].b;
						}
					}
				} else
				{
					for (uint j = 0; j < actualKernelSize; j++)
					{
						uint baseInverseAxisSkip = ((j + inverseAxisActualStart) * settings.imageWidth);

						for (uint k = 0; k < pointSkip; k++)
						{
							uint invertJ = (settings.imageWidth - 1) - (k + (i * pointSkip));

							uint pointsToSkip = invertJ + baseInverseAxisSkip;

							value += image [pointsToSkip].r +
							image [pointsToSkip].g +
							image [pointsToSkip].b;
						}
					}
				}

				// 765 is three times 255, the largest possible sum of r, g and b, so intensity
				// also falls in 0..1.
				coeffs.intensity [i] = factor * value / 765.0;
			}
		}
	}
}
