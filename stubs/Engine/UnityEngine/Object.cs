// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform):
// only what the scripts in src/ and the scene host call. Not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }

		/// <summary>
		/// Clones the original's GameObject with its children and components under parent.
		/// References inside the clone point at the cloned parts; events start with no listeners.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneHierarchy(source, map);
			clone.name = source.name + "(Clone)";
			foreach (Component component in map.Values.OfType<Component>().Where(c => !(c is Transform)))
			{
				for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object value = field.GetValue(component);
						if (value is Object part && map.TryGetValue(part, out Object copy))
							field.SetValue(component, copy);
						else if (value is UnityEventBase)
							field.SetValue(component, Activator.CreateInstance(value.GetType()));
						else if (value is Delegate)
							field.SetValue(component, null);
					}
				}
			}
			clone.transform.SetParent(parent);
			return (T)map[original];
		}

		private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.name);
			clone.SetActive(source.activeSelf);
			map[source] = clone;
			map[source.transform] = clone.transform;
			foreach (Component component in source.Components.Where(c => !(c is Transform)))
			{
				// MemberwiseClone copies every field, private and unserialized ones included,
				// while Unity's Instantiate copies only serialized fields.
				var copy = (Component)component.MemberwiseClone();
				clone.Attach(copy);
				map[component] = copy;
			}
			foreach (Transform child in source.transform.Children)
			{
				CloneHierarchy(child.gameObject, map).transform.SetParent(clone.transform);
			}
			return clone;
		}

		/// <summary>
		/// Takes a GameObject out of its parent, so it leaves the scene.
		/// </summary>
		public static void Destroy(Object obj)
		{
			(obj as GameObject)?.transform.SetParent(null);
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> Components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
		}

		public Transform transform => (Transform)Components[0];
		public bool activeSelf { get; private set; } = true;

		/// <summary>
		/// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
		/// scripts.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			Attach(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return Components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>()
		{
			return Components.OfType<T>().ToArray();
		}

		internal void Attach(Component component)
		{
			component.gameObject = this;
			// The name is copied once, so renaming the GameObject later leaves its components'
			// names behind, while Unity's Component.name always reads the GameObject's name.
			component.name = name;
			Components.Add(component);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		internal readonly List<Transform> Children = new List<Transform>();

		public Transform parent { get; private set; }
		public int childCount => Children.Count;

		public Transform GetChild(int index)
		{
			return Children[index];
		}

		public void SetParent(Transform newParent)
		{
			parent?.Children.Remove(this);
			parent = newParent;
			newParent?.Children.Add(this);
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var asset = (ScriptableObject)Activator.CreateInstance(type, true);
			asset.name = type.Name;
			return asset;
		}
	}
}
