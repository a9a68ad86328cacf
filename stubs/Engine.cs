// Stand-in for the Unity player loop: keeps the live objects, runs frames (fixed steps, trigger
// stays, Start, Update, OnGUI, audio filters) and takes the host's input and camera pictures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
	public static class Engine
	{
		const double FixedStep = 0.02;
		const int SampleRate = 44100, BlockFrames = 1024, FrameRate = 60;

		static readonly List<GameObject> registry = new List<GameObject>();
		static readonly List<KeyValuePair<Rect, string>> labelList = new List<KeyValuePair<Rect, string>>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static double time, fixedTime;
		static long frames;

		internal static Color32[] cameraPixels;
		internal static int cameraWidth, cameraHeight;

		public static float cameraRotation;
		public static Action<float[]> onAudioBlock;
		public static long audioFramesRendered { get; private set; }
		public static IReadOnlyList<KeyValuePair<Rect, string>> labels { get { return labelList; } }
		public static IEnumerable<GameObject> objects { get { return registry.ToArray(); } }

		internal static void Register(GameObject go) { registry.Add(go); }
		internal static void AddLabel(Rect rect, string text) { labelList.Add(new KeyValuePair<Rect, string>(rect, text)); }

		public static void Frame()
		{
			// Unlike Unity, where deltaTime is the measured time of the last frame, every frame
			// here advances exactly 1/60 s scaled by timeScale.
			Time.deltaTime = 1f / FrameRate * Time.timeScale;
			time += Time.deltaTime;
			Time.time = (float)time;
			frames++;

			while (fixedTime + FixedStep <= time + 1e-9)
			{
				fixedTime += FixedStep;
				foreach (Component c in Components(true)) Send(c, "FixedUpdate");
				TriggerStays();
			}

			for (List<Component> pending = Components(false); pending.Count > 0; pending = Components(false))
			{
				foreach (Component c in pending)
				{
					c.started = true;
					Send(c, "Start");
				}
			}

			foreach (Component c in Components(true)) Send(c, "Update");
			labelList.Clear();
			// Each component's OnGUI runs once per frame here, while Unity may call it several
			// times a frame, once per GUI event.
			foreach (Component c in Components(true)) Send(c, "OnGUI");
			Input.down.Clear();
			Input.up.Clear();

			while (audioFramesRendered < frames * SampleRate / FrameRate) RenderAudioBlock();
		}

		public static void RunFor(float seconds)
		{
			for (int i = (int)Math.Round(seconds * FrameRate); i > 0; i--) Frame();
		}

		public static void Unload()
		{
			foreach (GameObject go in registry)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			registry.Clear();
			Time.time = 0;
			Time.deltaTime = 0;
			Time.timeScale = 1;
			time = fixedTime = 0;
			frames = 0;
			audioFramesRendered = 0;
			Input.down.Clear();
			Input.up.Clear();
			Input.axes.Clear();
			Input.acceleration = new Vector3(0, 0, 0);
			Input.gyro = new Gyroscope();
			cameraPixels = null;
			cameraWidth = cameraHeight = 0;
			cameraRotation = 0;
			labelList.Clear();
			onAudioBlock = null;
		}

		public static void KeyDown(KeyCode key) { Input.down.Add(key); }
		public static void KeyUp(KeyCode key) { Input.up.Add(key); }
		public static void SetAxis(string name, float value) { Input.axes[name] = value; }

		public static void ShowCameraFrame(Color32[] pixels, int width, int height)
		{
			cameraPixels = pixels;
			cameraWidth = width;
			cameraHeight = height;
		}

		// Binary PPM (P6, maxval 255). The file's first row is the top; the picture is kept bottom
		// row first, as GetPixels32 hands it out.
		public static void ShowCameraFrame(string ppmPath)
		{
			byte[] file = File.ReadAllBytes(ppmPath);
			int pos = 0;
			string magic = Token(file, ref pos);
			int width = int.Parse(Token(file, ref pos)), height = int.Parse(Token(file, ref pos));
			int maxval = int.Parse(Token(file, ref pos));
			if (magic != "P6" || maxval != 255) throw new InvalidDataException(ppmPath + ": not a P6 PPM with maxval 255");
			pos++;
			Color32[] pixels = new Color32[width * height];
			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < width; col++, pos += 3)
					pixels[(height - 1 - row) * width + col] = new Color32(file[pos], file[pos + 1], file[pos + 2], 255);
			}
			ShowCameraFrame(pixels, width, height);
		}

		static string Token(byte[] file, ref int pos)
		{
			while (true)
			{
				if (file[pos] == '#') while (file[pos] != '\n' && file[pos] != '\r') pos++;
				else if (char.IsWhiteSpace((char)file[pos])) pos++;
				else break;
			}
			int start = pos;
			while (!char.IsWhiteSpace((char)file[pos]) && file[pos] != '#') pos++;
			return System.Text.Encoding.ASCII.GetString(file, start, pos - start);
		}

		// Live components in object order, either the started ones or the ones awaiting Start.
		static List<Component> Components(bool started)
		{
			List<Component> list = new List<Component>();
			foreach (GameObject go in registry.ToArray())
			{
				foreach (Component c in go.components.ToArray())
					if (c.started == started && !c.destroyed) list.Add(c);
			}
			return list;
		}

		// Boxes are 1x1x1 around each transform's position.
		static void TriggerStays()
		{
			foreach (GameObject trigger in registry.ToArray())
			{
				BoxCollider box = trigger.GetComponent<BoxCollider>();
				if (box == null || !box.isTrigger) continue;
				foreach (GameObject other in registry.ToArray())
				{
					BoxCollider otherBox = other.GetComponent<BoxCollider>();
					// Unlike Unity, the box's size and centre are ignored, only the other object
					// may supply the Rigidbody, and OnTriggerStay goes only to the trigger's
					// components, not to the other object's.
					if (other == trigger || otherBox == null || other.GetComponent<Rigidbody>() == null) continue;
					Vector3 d = trigger.transform.position - other.transform.position;
					if (Math.Abs(d.x) >= 1 || Math.Abs(d.y) >= 1 || Math.Abs(d.z) >= 1) continue;
					foreach (Component c in trigger.components.ToArray())
						if (c.started && !c.destroyed) Send(c, "OnTriggerStay", otherBox);
				}
			}
		}

		static void RenderAudioBlock()
		{
			float[] mix = new float[BlockFrames * 2];
			foreach (GameObject go in registry.ToArray())
			{
				if (go.GetComponent<AudioSource>() == null) continue;
				float[] data = new float[BlockFrames * 2];
				// Unity calls OnAudioFilterRead on its audio thread with a buffer size set by its
				// audio settings; here it runs on the calling thread right after the frame's
				// updates, in blocks of 1024 stereo frames.
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed) Send(c, "OnAudioFilterRead", data, 2);
				for (int i = 0; i < mix.Length; i++) mix[i] += data[i];
			}
			if (onAudioBlock != null) onAudioBlock(mix);
			audioFramesRendered += BlockFrames;
		}

		// Calls the named method if the component's class (or a base class) declares one, passing
		// as many of args as it takes. Exceptions are logged and the loop goes on.
		internal static void Send(Component c, string name, params object[] args)
		{
			MethodInfo m = Find(c.GetType(), name);
			if (m == null) return;
			int count = m.GetParameters().Length;
			object[] pass = count == 0 ? null : args;
			if (count > 0 && count != args.Length) Array.Resize(ref pass, count);
			try
			{
				m.Invoke(c, pass);
			}
			catch (TargetInvocationException e)
			{
				Exception inner = e.InnerException ?? e;
				Debug.Write("Exception in " + c.GetType().Name + "." + name + ": " + inner.Message,
					inner.StackTrace ?? "", LogType.Exception);
			}
		}

		static MethodInfo Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(flags))
					if (m.Name == name) { found = m; break; }
			}
			methods[key] = found;
			return found;
		}
	}
}
