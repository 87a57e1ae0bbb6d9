// Stand-in for Unity's engine, which these machines lack: Instantiate's cloning and the
// serializer's defaults for public fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Serializer
	{
		// Public fields of the script's own classes, as Unity's serializer sees them.
		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			// Only public fields count here. Unity also serializes private fields marked
			// [SerializeField], which this stub skips.
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false))
						yield return f;
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.GetConstructor(Type.EmptyTypes) != null;
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		// A public string, array, List<T> or [Serializable] class is never null: it starts empty.
		internal static void FillDefaults(object target, int depth = 0)
		{
			if (depth > 7)
				return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (f.GetValue(target) != null)
					continue;
				Type t = f.FieldType;
				if (t == typeof(string))
					f.SetValue(target, string.Empty);
				else if (t.IsArray)
					f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (IsList(t))
					f.SetValue(target, Activator.CreateInstance(t));
				else if (IsSerializableClass(t))
				{
					object value = Activator.CreateInstance(t);
					FillDefaults(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}

		// Copies a serialized value; references into the cloned hierarchy point at the clones.
		internal static object Copy(object value, Dictionary<Object, Object> map)
		{
			if (value == null)
				return null;
			Object obj = value as Object;
			if (obj != null)
			{
				Object clone;
				return map.TryGetValue(obj, out clone) ? clone : obj;
			}
			Type t = value.GetType();
			if (t.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
					copy.SetValue(Copy(source.GetValue(i), map), i);
				return copy;
			}
			if (IsList(t))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
					copy.Add(Copy(item, map));
				return copy;
			}
			if (IsSerializableClass(t))
			{
				object copy = Activator.CreateInstance(t);
				foreach (FieldInfo f in Fields(t))
					f.SetValue(copy, Copy(f.GetValue(value), map));
				return copy;
			}
			// Any other value, such as a Dictionary or a class without [Serializable], is shared
			// with the original by reference. In Unity such a field is not serialized, so the
			// clone keeps whatever its constructor gives it.
			return value;
		}
	}

	static class Cloner
	{
		internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(source, null, map, pairs);
			clone.name = source.name + "(Clone)";
			// The clone is always active here. Unity keeps the original's own active flag, so an
			// inactive original gives an inactive clone there.
			clone.m_activeSelf = true;
			clone.transform.position = position;
			clone.transform.rotation = rotation;

			foreach (KeyValuePair<Component, Component> pair in pairs)
				CopyFields(pair.Key, pair.Value, map);
			// Awake and OnEnable once the whole clone is in place.
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				MonoBehaviour script = pair.Value as MonoBehaviour;
				if (script != null)
					Host.Added(script, false);
			}
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject clone = new GameObject(source.name);
			clone.tag = source.tag;
			clone.m_activeSelf = source.m_activeSelf;
			map[source] = clone;
			map[source.transform] = clone.transform;
			if (parent != null)
				clone.transform.parent = parent;
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;

			foreach (Component component in source.m_components)
			{
				if (component is Transform)
					continue;
				Component copy = (Component)Activator.CreateInstance(component.GetType());
				copy.m_gameObject = clone;
				clone.m_components.Add(copy);
				map[component] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(component, copy));
			}
			foreach (Transform child in source.transform.m_children)
				CloneTree(child.gameObject, clone.transform, map, pairs);
			return clone;
		}

		// Scripts copy their public fields; the engine's own components copy their whole state.
		static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			Behaviour behaviour = source as Behaviour;
			if (behaviour != null)
				((Behaviour)copy).m_enabled = behaviour.m_enabled;
			if (source is MonoBehaviour)
			{
				foreach (FieldInfo f in Serializer.Fields(source.GetType()))
					f.SetValue(copy, Serializer.Copy(f.GetValue(source), map));
				return;
			}
			for (Type t = source.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					f.SetValue(copy, Serializer.Copy(f.GetValue(source), map));
		}
	}
}
