// Stand-in for Unity (UnityEngine): Object.Instantiate's copy: the hierarchy, its components and their fields, references inside pointed at the clone. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (parent == null)
			{
				parent = null;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)Serializer.NewShell(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			EngineHost.BeginDefer();
			try
			{
				GameObject clone = CloneTree(source, map);
				clone.name = source.name + "(Clone)";
				foreach (Component component in map.Keys.OfType<Component>().ToArray())
				{
					CopyComponent(component, (Component)map[component], map);
				}
				Transform from = source.transform;
				Transform to = clone.transform;
				if (position.HasValue)
				{
					to.SetParent(parent, false);
					to.position = position.Value;
					to.rotation = rotation.Value;
				}
				else if (parent == null || worldPositionStays)
				{
					to.position = from.position;
					to.rotation = from.rotation;
					to.localScale = parent == null ? from.localScale : from.lossyScale;
					to.SetParent(parent, true);
				}
				else
				{
					to.SetParent(parent, false);
				}
				return (Object)map[original];
			}
			finally
			{
				EngineHost.EndDefer();
			}
		}

		private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject clone = new GameObject(source.name);
			clone._ActiveSelf = source._ActiveSelf;
			map[source] = clone;
			map[source.transform] = clone.transform;
			foreach (Component component in source._Components)
			{
				if (!(component is Transform))
				{
					map[component] = clone.AddComponent(component.GetType());
				}
			}
			foreach (Transform child in source.transform._Children)
			{
				Transform childClone = CloneTree(child.gameObject, map).transform;
				childClone._Parent = clone.transform;
				clone.transform._Children.Add(childClone);
			}
			return clone;
		}

		private static void CopyComponent(Component source, Component clone, Dictionary<object, object> map)
		{
			if (source is Transform transform)
			{
				((Transform)clone).CopyFrom(transform);
				return;
			}
			if (source is Behaviour behaviour)
			{
				((Behaviour)clone)._IsEnabled = behaviour._IsEnabled;
			}
			CopyFields(source, clone, map);
		}

		// Every field but [NonSerialized] ones; values Unity could never serialize (dictionaries, C# events on objects...) stay as the clone's constructor made them.
		private static void CopyFields(object source, object clone, Dictionary<object, object> map)
		{
			foreach (FieldInfo field in Serializer.AllFields(source.GetType()))
			{
				if (Serializer.IsNonSerialized(field))
				{
					continue;
				}
				object value = field.GetValue(source);
				Type type = value?.GetType() ?? field.FieldType;
				if (!IsCopyable(type) || (source is Object && typeof(Delegate).IsAssignableFrom(type)))
				{
					continue;
				}
				// Delegates held by plain serializable objects and closures are copied here and
				// rebound by Rebind to the cloned targets. Unity's serializer stores no delegates,
				// so in its clone those fields come back null or as their initializer left them.
				field.SetValue(clone, Copy(value, map));
			}
		}

		private static bool IsCopyable(Type t)
		{
			return t.IsValueType || t == typeof(string) || t.IsArray || Serializer.IsList(t) || Serializer.IsPlainSerializable(t) || IsClosure(t)
				|| typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t);
		}

		private static bool IsClosure(Type t) => t.IsDefined(typeof(CompilerGeneratedAttribute), false) && t.Name.Contains("<>");

		private static object Copy(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			if (value is Object || !value.GetType().IsValueType)
			{
				if (map.TryGetValue(value, out object mapped))
				{
					return mapped;
				}
				if (value is Object)
				{
					return value;
				}
			}
			Type type = value.GetType();
			if (value is Delegate d)
			{
				return Rebind(d, map);
			}
			if (value is Array array)
			{
				Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
				map[value] = arrayCopy;
				for (int i = 0; i < array.Length; i++)
				{
					arrayCopy.SetValue(Copy(array.GetValue(i), map), i);
				}
				return arrayCopy;
			}
			if (Serializer.IsList(type))
			{
				IList listCopy = (IList)Activator.CreateInstance(type);
				map[value] = listCopy;
				foreach (object item in (IList)value)
				{
					listCopy.Add(Copy(item, map));
				}
				return listCopy;
			}
			if (type.IsValueType)
			{
				CopyFields(value, value, map);
				return value;
			}
			if (Serializer.IsPlainSerializable(type) || (IsClosure(type) && Serializer.AllFields(type).Length > 0))
			{
				object copy = Serializer.NewShell(type);
				// The map copies a plain object reached twice only once, so references shared in
				// the source stay shared in the clone, and a null field stays null; arrays and
				// lists keep shared references the same way. Unity's serializer inlines such
				// objects per field, so each field gets its own copy, and a null plain field comes
				// back as a new empty instance.
				map[value] = copy;
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}

		// Listeners whose target was copied call the copy.
		private static Delegate Rebind(Delegate d, Dictionary<object, object> map)
		{
			Delegate result = null;
			foreach (Delegate part in d.GetInvocationList())
			{
				object target = part.Target;
				object newTarget = target == null ? null : Copy(target, map);
				result = Delegate.Combine(result, ReferenceEquals(newTarget, target) ? part : Delegate.CreateDelegate(part.GetType(), newTarget, part.Method));
			}
			return result;
		}
	}
}
