// Stand-in for Unity (UnityEngine): Unity's serialized-field rules, headless: JSON assets, JsonUtility, scene placeholders. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => JsonSerializer.Serialize(Serializer.FieldValues(obj));

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			// Malformed text makes JsonDocument.Parse throw System.Text.Json's JsonException,
			// where Unity's JsonUtility throws ArgumentException.
			using (JsonDocument document = JsonDocument.Parse(json, Serializer.JsonOptions))
			{
				Serializer.Populate(objectToOverwrite, document.RootElement);
			}
		}
	}

	internal static class Serializer
	{
		internal static readonly JsonDocumentOptions JsonOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
		/// <summary>
		/// Unity's own serialization depth limit is 10. Here, blank nested plain classes are built
		/// only down to 7 levels.
		/// </summary>
		private const int MaxDepth = 7;

		// The engine's own bookkeeping lives in these; walks over a type's fields stop there.
		private static readonly HashSet<Type> _EngineBases = new HashSet<Type>
		{
			typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour),
			typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform), typeof(GameObject)
		};
		private static readonly Dictionary<Type, FieldInfo[]> _AllFields = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, FieldInfo[]> _SerializedFields = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<string, Type> _Types = new Dictionary<string, Type>();

		internal static FieldInfo[] AllFields(Type type)
		{
			if (!_AllFields.TryGetValue(type, out FieldInfo[] fields))
			{
				List<FieldInfo> found = new List<FieldInfo>();
				for (Type t = type; t != null && !_EngineBases.Contains(t); t = t.BaseType)
				{
					found.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				}
				_AllFields[type] = fields = found.ToArray();
			}
			return fields;
		}

		// Public or [SerializeField], not [NonSerialized], not readonly: what Unity would save.
		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (!_SerializedFields.TryGetValue(type, out FieldInfo[] fields))
			{
				_SerializedFields[type] = fields = AllFields(type)
					.Where(f => !f.IsInitOnly && !IsNonSerialized(f) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
					.ToArray();
			}
			return fields;
		}

		internal static bool IsNonSerialized(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute), false);

		internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		// A [Serializable] class of the game's or the engine's own (not System's, not an Object, not a delegate).
		internal static bool IsPlainSerializable(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& !(t.Namespace ?? string.Empty).StartsWith("System");
		}

		internal static object NewShell(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static Type FindType(string fullName)
		{
			string wanted = fullName.Replace('+', '.');
			if (!_Types.TryGetValue(wanted, out Type found))
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try
					{
						types = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types.Where(t => t != null).ToArray();
					}
					found = types.FirstOrDefault(t => t.FullName != null && t.FullName.Replace('+', '.') == wanted);
					if (found != null)
					{
						_Types[wanted] = found;
						break;
					}
				}
			}
			if (found == null)
			{
				Debug.LogError("JSON asset: unknown type '" + fullName + "'.");
			}
			return found;
		}

		// Sets the serialized fields named in the JSON object; then, as Unity's loader, no serialized string, array, list or plain class stays null; art left out is a blank placeholder.
		internal static void Populate(object target, JsonElement json)
		{
			if (json.ValueKind != JsonValueKind.Object)
			{
				Debug.LogError("JSON: an object was expected for " + target.GetType().Name + ".");
				return;
			}
			FieldInfo[] fields = SerializedFields(target.GetType());
			foreach (JsonProperty property in json.EnumerateObject())
			{
				if (property.Name == "$type")
				{
					continue;
				}
				FieldInfo field = Array.Find(fields, f => f.Name == property.Name);
				if (field == null)
				{
					// Unity's JsonUtility skips a key that matches no field without a message.
					// Here each such key logs a warning, and the other keys are still read.
					Debug.LogWarning("JSON: " + target.GetType().Name + " has no serialized field '" + property.Name + "'.");
					continue;
				}
				try
				{
					field.SetValue(target, Read(property.Value, field.FieldType));
				}
				catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
				{
					Debug.LogError("JSON: cannot read " + target.GetType().Name + "." + field.Name + ": " + e.Message);
				}
			}
			ApplyDefaults(target, 0);
		}

		internal static object Read(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null)
			{
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			}
			if (t == typeof(string))
			{
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			}
			if (t == typeof(bool))
			{
				return e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
			}
			if (t.IsEnum)
			{
				// Enum names, matched without regard to case, are read here as well as numbers.
				// Unity's JsonUtility reads and writes enums only as numbers.
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			}
			if (t.IsPrimitive || t == typeof(decimal))
			{
				object number = e.ValueKind == JsonValueKind.String ? e.GetString() : e.TryGetInt64(out long whole) ? whole : (object)e.GetDouble();
				return Convert.ChangeType(number, t, CultureInfo.InvariantCulture);
			}
			if (t.IsArray || IsList(t))
			{
				Type itemType = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
				foreach (JsonElement item in e.EnumerateArray())
				{
					items.Add(Read(item, itemType));
				}
				if (!t.IsArray)
				{
					return items;
				}
				Array array = Array.CreateInstance(itemType, items.Count);
				items.CopyTo(array, 0);
				return array;
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				return ReadObjectReference(e, t);
			}
			if (e.ValueKind == JsonValueKind.Object && (t.IsValueType || IsPlainSerializable(t)))
			{
				object value = NewShell(t);
				Populate(value, e);
				return value;
			}
			return ReadOther(e, t);
		}

		// A ScriptableObject inline ("$type" optional) or any asset by its Resources path; GameObjects and components are the builders' job.
		private static object ReadObjectReference(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.String)
			{
				return Resources.Load(e.GetString(), t);
			}
			if (e.ValueKind == JsonValueKind.Object && typeof(ScriptableObject).IsAssignableFrom(t))
			{
				Type type = e.TryGetProperty("$type", out JsonElement typeName) ? FindType(typeName.GetString()) : t;
				if (type != null && t.IsAssignableFrom(type) && !type.IsAbstract)
				{
					ScriptableObject asset = ScriptableObject.CreateInstance(type);
					Populate(asset, e);
					return asset;
				}
			}
			return null;
		}

		// Types with their own text form (Parse) or a conversion from a number, else System.Text.Json's view.
		private static object ReadOther(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.String)
			{
				MethodInfo parse = t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
				if (parse != null)
				{
					return parse.Invoke(null, new object[] { e.GetString() });
				}
			}
			if (e.ValueKind == JsonValueKind.Number)
			{
				MethodInfo convert = t.GetMethods(BindingFlags.Public | BindingFlags.Static)
					.FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType == typeof(double));
				if (convert != null)
				{
					return convert.Invoke(null, new object[] { e.GetDouble() });
				}
			}
			return JsonSerializer.Deserialize(e.GetRawText(), t, new JsonSerializerOptions { IncludeFields = true });
		}

		internal static void ApplyDefaults(object target, int depth)
		{
			foreach (FieldInfo field in SerializedFields(target.GetType()))
			{
				if (field.GetValue(target) == null)
				{
					object blank = BlankValue(field.FieldType, depth);
					if (blank != null)
					{
						field.SetValue(target, blank);
					}
				}
			}
		}

		private static object BlankValue(Type t, int depth)
		{
			if (t == typeof(string))
			{
				return string.Empty;
			}
			if (t.IsArray)
			{
				return Array.CreateInstance(t.GetElementType(), 0);
			}
			if (IsList(t))
			{
				return Activator.CreateInstance(t);
			}
			if (depth < MaxDepth && IsPlainSerializable(t))
			{
				object value = NewShell(t);
				ApplyDefaults(value, depth + 1);
				return value;
			}
			return Resources.IsArt(t) ? Activator.CreateInstance(t, true) : null;
		}

		// The serialized fields as plain values, Unity's shapes: enums as numbers; references to Objects are not written (null here).
		internal static Dictionary<string, object> FieldValues(object value)
		{
			return SerializedFields(value.GetType())
				.Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.FieldType.IsInterface && (!f.FieldType.IsClass || f.FieldType == typeof(string)
					|| f.FieldType.IsArray || IsList(f.FieldType) || IsPlainSerializable(f.FieldType) || typeof(Object).IsAssignableFrom(f.FieldType)))
				.ToDictionary(f => f.Name, f => PlainValue(f.GetValue(value)));
		}

		private static object PlainValue(object value)
		{
			switch (value)
			{
				case null:
				case Object _:
					return null;
				case Enum _:
					return Convert.ToInt64(value);
				case IList list:
					// Items of a list or array whose class lacks [Serializable] are still written
					// here, field by field. Unity leaves out a list or array of such a class.
					return list.Cast<object>().Select(PlainValue).ToList();
				default:
					return value is string || value.GetType().IsPrimitive || value is decimal ? value : FieldValues(value);
			}
		}

		// What a wired scene holds under each component: an unset reference gets a blank object that the builder's make creates under the component's holder
		// (the field isHolder names, so its parts show and hide with it and clones carry their own) or the component itself; a game behaviour field gets
		// the builder's one object of that type in the scene (holders excepted), else a part of its own; arrays and lists stay empty. The fields in
		// leaveEmpty ("Type.field", or "object.field" for one object) stay unset, as a wired scene leaves them for the code.
		internal static void FillPlaceholders(GameObject[] roots, Func<FieldInfo, bool> isHolder, Func<Type, string, Transform, Component> make, ICollection<string> leaveEmpty)
		{
			Component[] built = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToArray();
			Queue<(object, Component, int)> pending = new Queue<(object, Component, int)>(built.Select(c => ((object)c, c, 0)));
			while (pending.Count > 0)
			{
				(object target, Component owner, int depth) = pending.Dequeue();
				foreach (FieldInfo field in SerializedFields(target.GetType()).OrderBy(f => isHolder(f) ? 0 : 1))
				{
					object value = field.GetValue(target);
					if (value is IList list)
					{
						foreach (object item in list)
						{
							if (item != null && IsPlainSerializable(item.GetType()))
							{
								pending.Enqueue((item, owner, depth));
							}
						}
					}
					else if (value == null && !leaveEmpty.Contains(target.GetType().Name + "." + field.Name) && !leaveEmpty.Contains(owner.name + "." + field.Name))
					{
						Transform parent = Holder(target, isHolder) ?? Holder(owner, isHolder) ?? owner.transform;
						value = Placeholder(field, parent, owner, built, isHolder, make, depth, pending) ?? BlankValue(field.FieldType, MaxDepth);
						if (value != null)
						{
							field.SetValue(target, value);
						}
					}
				}
			}
		}

		private static object Placeholder(FieldInfo field, Transform parent, Component owner, Component[] built, Func<FieldInfo, bool> isHolder,
			Func<Type, string, Transform, Component> make, int depth, Queue<(object, Component, int)> pending)
		{
			Type t = field.FieldType;
			bool engineType = t.Assembly == typeof(Object).Assembly;
			if (t == typeof(GameObject))
			{
				return make(typeof(Transform), field.Name, parent).gameObject;
			}
			if (typeof(Component).IsAssignableFrom(t))
			{
				Component found = engineType || isHolder(field) ? null : Array.Find(built, c => t.IsInstanceOfType(c));
				if (found == null && !t.IsAbstract && (engineType || depth < 3))
				{
					found = make(t, field.Name, parent);
					if (!engineType)
					{
						pending.Enqueue((found, found, depth + 1));
					}
				}
				return found;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(t))
			{
				return engineType && !t.IsAbstract ? ScriptableObject.CreateInstance(t) : null;
			}
			if (typeof(Object).IsAssignableFrom(t) && engineType && !t.IsAbstract && t != typeof(Object))
			{
				Object blank = (Object)Activator.CreateInstance(t, true);
				blank.name = field.Name;
				return blank;
			}
			if (IsPlainSerializable(t) && depth < MaxDepth)
			{
				object value = NewShell(t);
				pending.Enqueue((value, owner, depth + 1));
				return value;
			}
			return null;
		}

		private static Transform Holder(object target, Func<FieldInfo, bool> isHolder)
		{
			object holder = SerializedFields(target.GetType()).Where(isHolder).Select(f => f.GetValue(target)).FirstOrDefault(v => v != null && v != target);
			return holder is Component c ? c.transform : (holder as GameObject)?.transform;
		}
	}
}
