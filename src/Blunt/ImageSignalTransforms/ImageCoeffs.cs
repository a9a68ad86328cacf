namespace Blunt.ImageSignalTransforms
{
	/// <summary>
	/// The base of the profiles an image analysis produces.
	/// </summary>
	public class ImageCoeffs
	{
	}
}
