/*
 * Runs forward FFTs over image coefficient series using LomontFFT. Each forward call sizes the
 * transform buffers for interleaved complex data and can copy the real samples in with zero
 * imaginary parts. It then transforms the buffers in place, leaving the spectrum in the ft
 * containers.
 */
using UnityEngine;
using Lomont;

namespace Blunt.ImageSignalTransforms
{
	public class FourierTransform1D
	{
		LomontFFT fft;

		public FourierTransform1D ()
		{
			fft = new LomontFFT ();
			fft.A = 1;
			fft.B = -1;
		}

		public void forward3D (ColourImageCoeffs1D data, bool copy = true)
		{
			// The size is twice the sample count, since each complex value takes one real slot and
			// one imaginary slot.
			data.ensureFreqSizes (data.bufferSize * 2);

			double[] rData = data.ftRed.getData ();
			double[] gData = data.ftGreen.getData ();
			double[] bData = data.ftBlue.getData ();

			// With copy false, whatever is already in the transform buffers gets transformed.
			if (copy)
			{
				double[] rsData = data.red.getData ();
				double[] gsData = data.green.getData ();
				double[] bsData = data.blue.getData ();

				for (int i = 0; i < data.bufferSize; i++)
				{
					rData [i * 2] = rsData [i];
					gData [i * 2] = gsData [i];
					bData [i * 2] = bsData [i];
					rData [i * 2 + 1] =
						gData [i * 2 + 1] =
							bData [i * 2 + 1] = 0.0;
				}
			}

			// The second argument selects the forward direction.
			fft.FFT (rData, true);
			fft.FFT (gData, true);
			fft.FFT (bData, true);
		}

		public void forward1D (ImageCoeffs1D data, bool copy = true)
		{
			data.ensureFreqSizes (data.bufferSize * 2);

			double[] rData = data.ftIntensity.getData ();

			if (copy)
			{
				double[] data_c = data.intensity.getData ();

				for (int i = 0; i < data.bufferSize; i++)
				{
					rData [i * 2] = data_c [i];
					rData [i * 2 + 1] = 0.0;
				}
			}

			fft.FFT (rData, true);
		}
	}
}
