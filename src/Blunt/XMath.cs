/*
 * Holds the factor π/180 that turns degrees into radians, so 90·DEG_TO_RAD ≈ 1.571.
 */
namespace Blunt.Utils
{
	public class XMath
	{
		public const float DEG_TO_RAD = (float)(System.Math.PI / 180.0);
	}
}
