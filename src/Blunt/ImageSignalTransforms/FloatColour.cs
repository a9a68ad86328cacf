/*
 * Three float colour channels with component-wise scaling and addition. Because this is a struct,
 * the operators change and return copies, and the caller's operands are left as they were.
 */
using UnityEngine;


namespace Blunt.ImageSignalTransforms
{
	public struct FloatColour
	{
		public float red, green, blue;

		public void normalize ()
		{
			// Dividing by the largest channel makes that channel 1. When every channel is 0 the
			// results are NaN.
			float maxValue = Mathf.Max (new float[] { red, blue, green });
			red /= maxValue;
			green /= maxValue;
			blue /= maxValue;
		}

		public static FloatColour operator * (FloatColour left, float scale)
		{
			left.red *= scale;
			left.green *= scale;
			left.blue *= scale;
			return left;
		}

		public static FloatColour operator + (FloatColour left, FloatColour right)
		{
			left.red += right.red;
			left.green += right.green;
			left.blue += right.blue;
			return left;
		}
	}
}
