/*
 * Names the red, green and blue channels of a colour.
 */
namespace Blunt.ImageSignalTransforms
{
	public enum ColourComponent
	{
		Red,
		Green,
		Blue
	}
}
