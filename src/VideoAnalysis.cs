using UnityEngine;
using Blunt.ImageSignalTransforms;
using Blunt.Synthesis;

/// <summary>
/// Turns each new camera frame into the colour and intensity values the music reads from
/// GlobalData, then announces them with GlobalData.fieldsUpdated.
/// </summary>
public class VideoAnalysis : MonoBehaviour
{
	/// <summary>
	/// The band analysed across the picture, as a fraction of its height; narrowed where the
	/// picture is not wide enough to hold it.
	/// </summary>
	public float kernelSize = 0.5f;

	/// <summary>
	/// The colour profile of the last frame, from bottom to top; null before the first frame.
	/// </summary>
	public ColourImageCoeffs1D tsfImage;

	private ImageCoeffs1D intensityImage;
	private FourierTransform1D fourier = new FourierTransform1D ();
	private ImageSynth synth;

	/// <summary>
	/// The synthesizer that plays the picture's profile; created on the first call.
	/// </summary>
	public ImageSynth getSynth ()
	{
		if (synth == null)
		{
			synth = new ImageSynth ();
		}
		return synth;
	}

	void Update ()
	{
		GlobalData data = GlobalData.instance ();
		if (!data.videoDidUpdate)
		{
			return;
		}

		WebCamTexture video = data.mainVideo;
		Color32[] pixels = video.GetPixels32 ();

		ColourBoxFilterKernel1D.BoxFilterSettings settings;
		settings.imageWidth = (uint)video.width;
		settings.imageHeight = (uint)video.height;
		settings.offsetAxis = 0;
		settings.swapAxis = false;
		settings.kernelSize = System.Math.Min (kernelSize, (float)video.width / video.height);

		if (tsfImage == null)
		{
			tsfImage = new ColourImageCoeffs1D ();
			tsfImage.bufferSize = data.numHarmonics;
			intensityImage = new ImageCoeffs1D ();
			intensityImage.bufferSize = data.numHarmonics;
		}

		ColourBoxFilterKernel1D.analyse (pixels, tsfImage, settings);
		ColourBoxFilterKernel1D.analyse (pixels, intensityImage, settings);
		fourier.forward1D (intensityImage);

		double[] profile = intensityImage.intensity.getData ();
		double sum = 0;
		for (int i = 0; i < intensityImage.bufferSize; i++)
		{
			sum += profile [i];
		}

		// The strongest of the frequency bins 1 to 8, less one, gives 0..7.
		double[] spectrum = intensityImage.ftIntensity.getData ();
		int strongest = 1;
		double strongestPower = -1;
		for (int k = 1; k <= 8; k++)
		{
			double power = spectrum [2 * k] * spectrum [2 * k] + spectrum [2 * k + 1] * spectrum [2 * k + 1];
			if (power > strongestPower)
			{
				strongestPower = power;
				strongest = k;
			}
		}

		data.dominantColour = ColourAnalysis.majorColourComponent (tsfImage);
		data.colourValueDeviations = ColourAnalysis.rgbDeviation (tsfImage);
		data.intensity = (float)(sum / intensityImage.bufferSize);
		data.dominantImageFrequency = strongest - 1;
		data.imageSynthTexture = tsfImage;

		GlobalData.fieldsUpdated ();
	}
}
