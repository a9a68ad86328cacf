// Stand-in for Unity's shaders, materials, textures and webcam: only the members the game's
// scripts call. The webcam shows whatever picture UnityStandIn.Engine was given.
using System;
using UnityStandIn;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Texture mainTexture;

		// Nothing is drawn, so the shader is not kept.
		public Material(Shader shader) { }
	}

	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
	}

	public class Texture2D : Texture { }

	public struct WebCamDevice
	{
		public string name;
	}

	public class WebCamTexture : Texture
	{
		bool playing;
		public float requestedFPS;
		public int requestedWidth, requestedHeight;

		public WebCamTexture(string deviceName) { name = deviceName; }

		public static WebCamDevice[] devices
		{
			get { return new WebCamDevice[] { new WebCamDevice { name = "Stand-in camera" } }; }
		}

		public void Play() { playing = true; }
		public bool didUpdateThisFrame { get { return playing && Engine.cameraPixels != null; } }
		public float videoRotationAngle { get { return Engine.cameraRotation; } }
		public override int width { get { return Engine.cameraWidth; } }
		public override int height { get { return Engine.cameraHeight; } }

		public Color32[] GetPixels32()
		{
			return Engine.cameraPixels == null ? new Color32[0] : (Color32[])Engine.cameraPixels.Clone();
		}
	}
}
