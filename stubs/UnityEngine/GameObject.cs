// Stand-in for Unity (UnityEngine): headless GameObject for PrideRix: components, active state, scene membership. Not the engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _Components = new List<Component>();
		internal bool _ActiveSelf = true;
		internal SceneData _Scene;
		private readonly RectTransform _Transform;

		public GameObject(string name)
		{
			this.name = name;
			_Scene = Scenes.Current;
			EngineHost.Register(this);
			// Every object gets a RectTransform in this stub, whereas Unity gives a new GameObject
			// a plain Transform.
			_Transform = (RectTransform)AddComponent(typeof(RectTransform));
		}

		public Transform transform => _Transform;

		public GameObject gameObject => this;

		public bool activeSelf => _ActiveSelf;

		public bool activeInHierarchy => _ActiveSelf && (_Transform._Parent == null || _Transform._Parent.gameObject.activeInHierarchy);

		internal SceneData SceneData => _Transform.root.gameObject._Scene;

		public void SetActive(bool value)
		{
			if (_ActiveSelf != value)
			{
				_ActiveSelf = value;
				EngineHost.RefreshTree(this);
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType) && _Transform != null)
			{
				return _Transform;
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component._GameObject = this;
			_Components.Add(component);
			if (component is Behaviour behaviour)
			{
				EngineHost.Register(behaviour);
				EngineHost.Refresh(behaviour);
			}
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _Components)
			{
				if (c is T found)
				{
					return found;
				}
			}
			return default;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _Components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			CollectComponents(found, true, true);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			CollectComponents(found, includeInactive, false);
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _Transform; t != null; t = t._Parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					T found = t.gameObject.GetComponent<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return default;
		}

		private void CollectComponents<T>(List<T> found, bool includeInactive, bool selfOnly)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in _Components)
			{
				if (c is T match)
				{
					found.Add(match);
				}
			}
			if (!selfOnly)
			{
				foreach (Transform child in _Transform._Children)
				{
					child.gameObject.CollectComponents(found, includeInactive, false);
				}
			}
		}

		// Calls the method on every component that has it (one argument or none), as Unity's SendMessage does.
		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (Component c in _Components.ToArray())
			{
				MethodInfo method = EngineHost.FindMessage(c.GetType(), methodName, 1) ?? EngineHost.FindMessage(c.GetType(), methodName, 0);
				if (method != null)
				{
					received = true;
					EngineHost.Call(c, method, method.GetParameters().Length == 1 ? new[] { value } : null);
				}
			}
			if (!received)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}
}
