// Stand-in for Unity (UnityEngine): headless object model for PrideRix: fake null, Instantiate, Destroy, Find. Not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private string _Name;
		internal bool _Destroyed;

		public string name
		{
			get { return NameHolder._Name; }
			set { NameHolder._Name = value; }
		}

		internal virtual Object NameHolder => this;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object o) => !IsNull(o);

		public override bool Equals(object other) => other == null ? IsNull(this) : other is Object o && this == o;

		public override int GetHashCode() => base.GetHashCode();

		public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

		internal static bool IsNull(Object o) => (object)o == null || o._Destroyed;

		public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);

		public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		// Takes effect at the end of the frame (or t seconds later), as in Unity.
		public static void Destroy(Object obj, float t = 0f) => EngineHost.ScheduleDestroy(obj, t);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null)
			{
				return;
			}
			if (go.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go._Scene = Scenes.DontDestroy;
		}

		// Like Unity, only objects that are active in the hierarchy are found.
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (go.activeInHierarchy)
				{
					// Only components are matched here, so asking for GameObject gives null,
					// whereas Unity can also return an active GameObject.
					Component c = go.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
	}
}
