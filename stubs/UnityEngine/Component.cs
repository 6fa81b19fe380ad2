// Stand-in for Unity (UnityEngine): headless components for PrideRix: Component, Behaviour, MonoBehaviour, ScriptableObject. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _GameObject;

		public GameObject gameObject => _GameObject;

		public Transform transform => _GameObject.transform;

		internal override Object NameHolder => (object)_GameObject != null ? _GameObject : this;

		public T GetComponent<T>() => _GameObject.GetComponent<T>();

		public Component GetComponent(Type type) => _GameObject.GetComponent(type);

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _GameObject.GetComponentsInChildren<T>(includeInactive);

		public T GetComponentInParent<T>() => _GameObject.GetComponentInParent<T>();

		public void SendMessage(string methodName, object value = null) => _GameObject.SendMessage(methodName, value);
	}

	public class Behaviour : Component
	{
		internal bool _IsEnabled = true;
		internal bool _Awoken;
		internal bool _OnEnableSent;
		internal bool _StartSent;

		public bool enabled
		{
			get { return _IsEnabled; }
			set
			{
				if (_IsEnabled != value)
				{
					_IsEnabled = value;
					EngineHost.Refresh(this);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// Runs to the first yield at once; returns null (with an error) when the object is inactive, as Unity does.
		public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

		public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);

		public void StopAllCoroutines() => Coroutines.StopAll(this);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			// Only the constructor runs here, so the new instance gets no Awake or OnEnable;
			// Unity's CreateInstance sends both.
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.name = string.Empty;
			return instance;
		}
	}
}
