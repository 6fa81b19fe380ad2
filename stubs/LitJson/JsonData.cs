// Working replacement for LitJson (JsonData, JsonMapper): parsing is handed on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace LitJson
{
	internal enum JsonType
	{
		None,
		Object,
		Array,
		String,
		Int,
		Long,
		Double,
		Boolean
	}

	// Numbers: integers that fit in int are Int, larger ones Long, others Double; the numeric casts coerce across the three.
	// Reading a key that an object (or an uninitialised JsonData) lacks gives null; a JSON null value is null too.
	public class JsonData
	{
		private JsonType _Type;
		private object _Value;
		private List<JsonData> _Items;
		private List<string> _Keys;
		private Dictionary<string, JsonData> _Properties;

		public JsonData()
		{
		}

		private JsonData(JsonType type, object value)
		{
			_Type = type;
			_Value = value;
			if (type == JsonType.Array)
			{
				_Items = new List<JsonData>();
			}
			else if (type == JsonType.Object)
			{
				_Keys = new List<string>();
				_Properties = new Dictionary<string, JsonData>();
			}
		}

		public bool IsObject { get { return _Type == JsonType.Object; } }
		public bool IsArray { get { return _Type == JsonType.Array; } }
		public bool IsString { get { return _Type == JsonType.String; } }
		public bool IsInt { get { return _Type == JsonType.Int; } }
		public bool IsLong { get { return _Type == JsonType.Long; } }
		public bool IsDouble { get { return _Type == JsonType.Double; } }
		public bool IsBoolean { get { return _Type == JsonType.Boolean; } }

		public int Count
		{
			get
			{
				switch (_Type)
				{
					case JsonType.Object: return _Keys.Count;
					case JsonType.Array: return _Items.Count;
					// An uninitialised JsonData counts as empty here, where LitJson throws
					// InvalidOperationException because it is not a collection.
					case JsonType.None: return 0;
					default: throw new InvalidOperationException("JsonData holding a " + _Type + " has no Count.");
				}
			}
		}

		public IList<string> KeysList
		{
			get { return IsObject ? _Keys.AsReadOnly() : new ReadOnlyCollection<string>(new string[0]); }
		}

		public bool ContainsKey(string key)
		{
			return IsObject && _Properties.ContainsKey(key);
		}

		public JsonData this[int index]
		{
			get
			{
				if (IsArray)
				{
					return _Items[index];
				}
				if (IsObject)
				{
					return _Properties[_Keys[index]];
				}
				throw new InvalidOperationException("JsonData holding a " + _Type + " can't be indexed by number.");
			}
		}

		public JsonData this[string key]
		{
			get
			{
				if (IsObject)
				{
					JsonData value;
					return _Properties.TryGetValue(key, out value) ? value : null;
				}
				if (_Type == JsonType.None)
				{
					return null;
				}
				throw new InvalidOperationException("JsonData holding a " + _Type + " has no key '" + key + "'.");
			}
		}

		public string ToJson()
		{
			StringBuilder builder = new StringBuilder();
			WriteTo(new JsonWriter(builder), this);
			return builder.ToString();
		}

		public override string ToString()
		{
			switch (_Type)
			{
				case JsonType.String: return (string)_Value;
				case JsonType.Int:
				case JsonType.Long:
				case JsonType.Double: return Convert.ToString(_Value, CultureInfo.InvariantCulture);
				case JsonType.Boolean: return (bool)_Value ? "true" : "false";
				// Objects, arrays and an uninitialised value print as their JSON text here, while
				// LitJson's ToString gives fixed labels such as "JsonData object".
				default: return ToJson();
			}
		}

		public static explicit operator string(JsonData data)
		{
			if (data == null)
			{
				return null;
			}
			if (!data.IsString)
			{
				throw new InvalidCastException("JsonData holding a " + data._Type + " is not a string.");
			}
			return (string)data._Value;
		}

		public static explicit operator bool(JsonData data)
		{
			if (data == null || !data.IsBoolean)
			{
				throw new InvalidCastException("JsonData " + Describe(data) + " is not a boolean.");
			}
			return (bool)data._Value;
		}

		public static explicit operator int(JsonData data)
		{
			switch (NumberType(data))
			{
				case JsonType.Int: return (int)data._Value;
				case JsonType.Long: return checked((int)(long)data._Value);
				default: return checked((int)(double)data._Value);
			}
		}

		public static explicit operator long(JsonData data)
		{
			switch (NumberType(data))
			{
				case JsonType.Int: return (int)data._Value;
				case JsonType.Long: return (long)data._Value;
				default: return checked((long)(double)data._Value);
			}
		}

		public static explicit operator double(JsonData data)
		{
			switch (NumberType(data))
			{
				case JsonType.Int: return (int)data._Value;
				case JsonType.Long: return (long)data._Value;
				default: return (double)data._Value;
			}
		}

		private static JsonType NumberType(JsonData data)
		{
			if (data == null || (!data.IsInt && !data.IsLong && !data.IsDouble))
			{
				throw new InvalidCastException("JsonData " + Describe(data) + " is not a number.");
			}
			return data._Type;
		}

		private static string Describe(JsonData data)
		{
			return data == null ? "null" : "holding a " + data._Type;
		}

		internal static JsonData FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					JsonData obj = new JsonData(JsonType.Object, null);
					foreach (JsonProperty property in element.EnumerateObject())
					{
						if (!obj._Properties.ContainsKey(property.Name))
						{
							obj._Keys.Add(property.Name);
						}
						obj._Properties[property.Name] = FromElement(property.Value);
					}
					return obj;
				case JsonValueKind.Array:
					JsonData array = new JsonData(JsonType.Array, null);
					foreach (JsonElement item in element.EnumerateArray())
					{
						array._Items.Add(FromElement(item));
					}
					return array;
				case JsonValueKind.String: return new JsonData(JsonType.String, element.GetString());
				case JsonValueKind.True: return new JsonData(JsonType.Boolean, true);
				case JsonValueKind.False: return new JsonData(JsonType.Boolean, false);
				case JsonValueKind.Number:
					int i;
					long l;
					if (element.TryGetInt32(out i))
					{
						return new JsonData(JsonType.Int, i);
					}
					if (element.TryGetInt64(out l))
					{
						return new JsonData(JsonType.Long, l);
					}
					return new JsonData(JsonType.Double, element.GetDouble());
				default: return null;
			}
		}

		private static void WriteTo(JsonWriter writer, JsonData data)
		{
			if (data == null)
			{
				writer.Write((string)null);
				return;
			}
			switch (data._Type)
			{
				case JsonType.Object:
					writer.WriteObjectStart();
					foreach (string key in data._Keys)
					{
						writer.WritePropertyName(key);
						WriteTo(writer, data._Properties[key]);
					}
					writer.WriteObjectEnd();
					break;
				case JsonType.Array:
					writer.WriteArrayStart();
					foreach (JsonData item in data._Items)
					{
						WriteTo(writer, item);
					}
					writer.WriteArrayEnd();
					break;
				case JsonType.String: writer.Write((string)data._Value); break;
				case JsonType.Int: writer.Write((int)data._Value); break;
				case JsonType.Long: writer.Write((long)data._Value); break;
				case JsonType.Double: writer.Write((double)data._Value); break;
				case JsonType.Boolean: writer.Write((bool)data._Value); break;
				default: writer.Write((string)null); break;
			}
		}
	}

	public static class JsonMapper
	{
		/// <summary>
		/// Single-quoted strings, which LitJson's reader accepts, make JsonDocument.Parse throw
		/// here.
		/// </summary>
		private static readonly JsonDocumentOptions _Options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static JsonData ToObject(string json)
		{
			// Malformed text throws System.Text.Json.JsonException, not LitJson's own
			// JsonException, so handlers that catch only the LitJson type miss it.
			using (JsonDocument document = JsonDocument.Parse(json, _Options))
			{
				return JsonData.FromElement(document.RootElement);
			}
		}
	}
}
