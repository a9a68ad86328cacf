/*
 * Scores how strongly each of red, green and blue stands out in a colour coefficient series, where
 * a channel's excess at a sample is its value minus the mean of the other two.
 * majorColourComponent gives extra weight to long runs of positive excess and returns the winning
 * channel, while rgbDeviation averages each channel's positive excess.
 */
using UnityEngine;

namespace Blunt.ImageSignalTransforms
{
	public class ColourAnalysis
	{
		public ColourAnalysis ()
		{
		}

		public static ColourComponent majorColourComponent (ColourImageCoeffs1D image)
		{
			double[] R = image.red.getData (),
				G = image.green.getData (),
				B = image.blue.getData ();

			double[] Z = new double[3];
			double[] X = new double[3];
			int[] neighbor = new int[3];

			for (int i = 0; i < image.bufferSize; i++)
			{
				X [0] = R [i] - (B [i] + G [i]) * 0.5;
				X [1] = G [i] - (B [i] + R [i]) * 0.5;
				X [2] = B [i] - (R [i] + G [i]) * 0.5;

				for (int j = 0; j < 3; j++)
				{
					// A positive excess extends the channel's run. The third sample in a row adds
					// its excess once, the fourth adds it twice, and so on, so runs shorter than
					// three add nothing. Any sample that is not positive resets the run.
					if (X [j] > 0)
					{
						neighbor [j]++;

						if (neighbor [j] >= 3)
						{
							Z [j] += (1 + neighbor [j] - 3) * X [j];
						}
					} else
					{
						neighbor [j] = 0;
					}
				}
			}

			// Ties go to the later channel. If red and green are equal, green is compared with
			// blue, and if all three scores are equal the result is Blue.
			if (Z [0] > Z [1])
			{
				if (Z [0] > Z [2])
				{
					return ColourComponent.Red;
				} else
				{
					return ColourComponent.Blue;
				}
			} else
			{
				if (Z [1] > Z [2])
				{
					return ColourComponent.Green;
				} else
				{
					return ColourComponent.Blue;
				}
			}
		}

		public static FloatColour rgbDeviation (ColourImageCoeffs1D image)
		{
			double rVal = 0.0, gVal = 0.0, bVal = 0.0;

			// Each positive excess counts 1/bufferSize, giving its mean over all samples. With
			// bufferSize 0 the loop does not run and all three values stay 0.
			double weight = 1.0 / image.bufferSize;

			double[]	red = image.red.getData (),
				green = image.green.getData (),
				blue = image.blue.getData ();

			for (int i = 0; i < image.bufferSize; i++)
			{
				double val = red [i] - (blue [i] + green [i]) / 2.0;

				rVal += (val > 0 ? val * weight : 0);

				val = green [i] - (red [i] + blue [i]) / 2.0;

				gVal += (val > 0 ? val * weight : 0);

				val = blue [i] - (red [i] + green [i]) / 2.0;

				bVal += (val > 0 ? val * weight : 0);
			}

			FloatColour fc;
			fc.red = (float)rVal;
			fc.green = (float)gVal;
			fc.blue = (float)bVal;

			return fc;
		}
	}
}
