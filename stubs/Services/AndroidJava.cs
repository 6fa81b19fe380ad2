// Stand-in for Unity's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass): no Java VM; the Java classes the game names are C# stand-ins, called by method name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIns;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		private static readonly Dictionary<string, Type> _Classes = new Dictionary<string, Type>
		{
			{ "com.unity3d.player.UnityPlayer", typeof(UnityPlayerStandIn) },
			{ "com.unity3d.player.UnityPlayerActivity", typeof(ActivityStandIn) },
			{ "java.lang.reflect.Array", typeof(JavaArrayStandIn) },
			{ "com.jalratra.notifications.NotificationsManager", typeof(NotificationsStandIn) },
			{ "com.jalratra.purchasing.PurchasingManager", typeof(PurchasingStandIn) },
		};

		internal string _ClassName;
		// The stand-in object, or the value itself for a Java string or array.
		internal object _Instance;

		internal AndroidJavaObject()
		{
		}

		public AndroidJavaObject(string className, params object[] args)
		{
			_ClassName = className;
			Type type;
			if (className == "java.lang.String")
			{
				_Instance = args[0];
			}
			else if (_Classes.TryGetValue(className, out type))
			{
				_Instance = Activator.CreateInstance(type, Unwrap(args));
			}
			else
			{
				// An unknown class only logs here, where Unity throws AndroidJavaException.
				Debug.Log("[Java] new " + className + ": no stand-in");
			}
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(_Instance, methodName, args);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(null, methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Convert<T>(Invoke(null, methodName, args));
		}

		public T GetStatic<T>(string fieldName)
		{
			Type type;
			PropertyInfo property = _Classes.TryGetValue(_ClassName, out type)
				? type.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)
				: null;
			if (property == null)
			{
				Debug.Log("[Java] " + _ClassName + "." + fieldName + ": no stand-in, default");
				return default(T);
			}
			return Convert<T>(property.GetValue(null));
		}

		private object Invoke(object target, string methodName, object[] args)
		{
			Type type;
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			MethodInfo method = _ClassName != null && _Classes.TryGetValue(_ClassName, out type)
				? type.GetMethods(flags).FirstOrDefault(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length)
				: null;
			if (method == null)
			{
				Debug.Log("[Java] " + _ClassName + "." + methodName + ": no stand-in, default");
				return null;
			}
			return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, Unwrap(args), null);
		}

		private static object[] Unwrap(object[] args)
		{
			return args.Select(arg => arg is AndroidJavaObject javaObject && javaObject._Instance != null ? javaObject._Instance : arg).ToArray();
		}

		private static T Convert<T>(object value)
		{
			if (value == null)
			{
				return default(T);
			}
			if (typeof(T) == typeof(AndroidJavaObject) && !(value is AndroidJavaObject))
			{
				string className = _Classes.FirstOrDefault(pair => pair.Value == value.GetType()).Key;
				return (T)(object)new AndroidJavaObject { _ClassName = className ?? value.GetType().FullName, _Instance = value };
			}
			return (T)value;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			_ClassName = className;
		}
	}
}

namespace StandIns
{
	public class UnityPlayerStandIn
	{
		public static ActivityStandIn CurrentActivity { get; } = new ActivityStandIn();
	}

	public class ActivityStandIn
	{
	}

	// java.lang.reflect.Array, as the game builds Java string arrays.
	public class JavaArrayStandIn
	{
		public static object[] NewInstance(object componentType, int length)
		{
			return new object[length];
		}

		public static void Set(object[] array, int index, object value)
		{
			array[index] = value;
		}
	}
}
