// Stand-in for Unity's object model (Object, GameObject, Component and the built-in components):
// only the members the game's scripts call.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	/// <summary>
	/// An object marked destroyed converts to false and equals null. A GameObject registers with
	/// the engine, keeps its components in a list with the Transform first, and sends Awake to each
	/// one as it is added.
	/// </summary>
	public class Object
	{
		internal bool destroyed;
		/// <summary>
		/// Each component keeps its own name here, so it stays null unless set; in Unity, a
		/// component's name is its GameObject's name.
		/// </summary>
		public string name { get; set; }

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aGone = !a, bGone = !b;
			if (aGone || bGone) return aGone && bGone;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			Engine.Register(this);
			AddComponent<Transform>();
		}

		public Transform transform { get { return GetComponent<Transform>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public T AddComponent<T>() where T : Component
		{
			T c = (T)Activator.CreateInstance(typeof(T), true);
			c.gameObject = this;
			components.Add(c);
			Engine.Send(c, "Awake");
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
			{
				T t = c as T;
				if (t != null) return t;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal bool started;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Transform parent;

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation.eulerAngles = value; }
		}
	}

	public class Collider : Component { }

	public class BoxCollider : Collider
	{
		public bool isTrigger;
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
	}

	public class AudioSource : Behaviour { }

	public class Renderer : Component
	{
		public Material material = new Material(Shader.Find("Default"));
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[0];
		public bool useWorldSpace = true;

		// Nothing is drawn, so colours and widths have no effect.
		public void SetColors(Color start, Color end) { }
		public void SetWidth(float start, float end) { }
		public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}
}
