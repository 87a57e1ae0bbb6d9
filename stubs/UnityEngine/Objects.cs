// Stand-in for Unity's engine, which these machines lack: objects, game objects, components and
// transforms, with Unity's null semantics for destroyed objects and its life cycle.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public enum SendMessageOptions { DontRequireReceiver }
	public enum Space { Self }

	public class Object
	{
		internal bool m_destroyed;
		string m_name = string.Empty;

		public virtual string name { get { return m_name; } set { m_name = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, position, rotation);
		}

		public static void Destroy(Object obj) { Host.Destroy(obj); }

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
			while (go.transform.parent != null)
				go = go.transform.parent.gameObject;
			go.m_persistent = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		// The array is of the requested type, so that it can be cast to it.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Host.s_objects)
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c))
						found.Add(c);
			}
			Array array = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				array.SetValue(found[i], i);
			return (Object[])array;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_persistent;
		Transform m_transform;

		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			m_transform = (Transform)AddComponent(typeof(Transform));
			Host.s_objects.Add(this);
		}

		public Transform transform { get { return m_transform; } }
		public bool activeInHierarchy { get { return m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); } }

		// Only flags the object; prefabs sit under an inactive holder and never wake.
		public void SetActive(bool value) { m_activeSelf = value; }

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.m_gameObject = this;
			m_components.Add(component);
			MonoBehaviour script = component as MonoBehaviour;
			if (script != null)
			{
				Serializer.FillDefaults(script);
				Host.Added(script, true);
			}
			return component;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			Collect(this, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found) where T : Component
		{
			if (!go.m_activeSelf)
				return;
			foreach (Component c in go.m_components)
				if (c is T)
					found.Add((T)c);
			foreach (Transform child in go.transform.m_children)
				Collect(child.gameObject, found);
		}

		public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true); }

		// Calls the method, public or not, on every script of the object.
		void Send(string methodName, object value, bool hasValue)
		{
			foreach (Component c in m_components.ToArray())
			{
				if (!(c is MonoBehaviour))
					continue;
				MethodInfo method = Host.FindMethod(c.GetType(), methodName, hasValue ? 1 : 0) ?? Host.FindMethod(c.GetType(), methodName, 0);
				if (method == null)
					continue;
				try
				{
					method.Invoke(c, method.GetParameters().Length == 1 ? new object[] { value } : null);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Host.s_objects)
				if (go.tag == tag && go.activeInHierarchy)
					return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public AudioSource audio { get { return (AudioSource)GetComponent(typeof(AudioSource)); } }
		public Renderer renderer { get { return (Renderer)GetComponent(typeof(Renderer)); } }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				MonoBehaviour script = this as MonoBehaviour;
				if (script != null)
					Host.EnabledChanged(script);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_onEnableCalled;
		internal Action m_update, m_onGUI;

		public bool useGUILayout { get; set; }

		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time); }
	}

	public class Transform : Component
	{
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;
		Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		internal Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		internal Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.position + m_parent.rotation * Vector3.Scale(m_parent.lossyScale, m_localPosition); }
			set
			{
				if (m_parent == null)
				{
					m_localPosition = value;
					return;
				}
				Vector3 local = Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
				Vector3 scale = m_parent.lossyScale;
				m_localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
			}
		}

		// Setting the parent keeps the world position, rotation and scale.
		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Vector3 worldPosition = position, worldScale = lossyScale;
				Quaternion worldRotation = rotation;
				if (m_parent != null)
					m_parent.m_children.Remove(this);
				m_parent = value;
				if (m_parent != null)
					m_parent.m_children.Add(this);
				Vector3 parentScale = m_parent == null ? Vector3.one : m_parent.lossyScale;
				m_localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
				rotation = worldRotation;
				position = worldPosition;
			}
		}

		public Transform Find(string name)
		{
			foreach (Transform child in m_children)
				if (child.name == name)
					return child;
			return null;
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			m_localRotation = m_localRotation * Quaternion.Euler(eulerAngles);
		}
	}
}
