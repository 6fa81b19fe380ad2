/*
 * LitJson helpers that read one typed value by key from a JSON object. They return false and a
 * default when the key is missing or holds another type, and the number readers accept int, long
 * and double alike. The class also maps X2JSON headers to column indexes and gives seconds since
 * 1970.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace JalraTra.Core.Common
{
	public static class Utils
	{
		/// <summary>
		/// Its Kind is Unspecified and subtraction ignores Kind, so a local DateTime is measured
		/// from local midnight, not UTC midnight.
		/// </summary>
		private static readonly DateTime _Epoch = new DateTime(1970, 1, 1);

		#region JSON

		public static bool GetJsonData(JsonData jsonData, string key, out JsonData value)
		{
			value = null;
			if (jsonData != null && jsonData.IsObject && jsonData.ContainsKey(key))
			{
				value = jsonData[key];
			}

			return value != null;
		}

		public static bool ParseJson(JsonData jsonData, string key, out string value)
		{
			JsonData data;
			value = null;
			if (GetJsonData(jsonData, key, out data) && data.IsString)
			{
				value = (string)data;
				return true;
			}

			return false;
		}

		public static bool ParseJson(JsonData jsonData, string key, out bool value)
		{
			JsonData data;
			value = false;
			if (GetJsonData(jsonData, key, out data) && data.IsBoolean)
			{
				value = (bool)data;
				return true;
			}

			return false;
		}

		public static bool ParseJson(JsonData jsonData, string key, out long value)
		{
			JsonData data;
			value = 0;
			if (!GetJsonData(jsonData, key, out data))
			{
				return false;
			}

			if (data.IsInt)
			{
				value = (int)data;
			}
			else if (data.IsLong)
			{
				value = (long)data;
			}
			else if (data.IsDouble)
			{
				// A double is truncated toward zero: 2.9 gives 2, -2.9 gives -2.
				value = (long)(double)data;
			}
			else
			{
				return false;
			}

			return true;
		}

		public static bool ParseJson(JsonData jsonData, string key, out int value)
		{
			long longValue;
			bool found = ParseJson(jsonData, key, out longValue);
			// Outside the int range, the cast in the default unchecked context keeps only the low
			// 32 bits.
			value = (int)longValue;
			return found;
		}

		public static bool ParseJson(JsonData jsonData, string key, out double value)
		{
			JsonData data;
			value = 0.0;
			if (!GetJsonData(jsonData, key, out data))
			{
				return false;
			}

			if (data.IsDouble)
			{
				value = (double)data;
			}
			else if (data.IsInt)
			{
				value = (int)data;
			}
			else if (data.IsLong)
			{
				value = (long)data;
			}
			else
			{
				return false;
			}

			return true;
		}

		public static bool ParseJson(JsonData jsonData, string key, out float value)
		{
			double doubleValue;
			bool found = ParseJson(jsonData, key, out doubleValue);
			// A float keeps about seven significant digits, so 123456789 reads as 123456792.
			value = (float)doubleValue;
			return found;
		}

		public static bool ParseJson(JsonData jsonData, string key, out List<string> value)
		{
			JsonData data;
			value = null;
			if (!GetJsonData(jsonData, key, out data) || !data.IsArray)
			{
				return false;
			}

			value = new List<string>();
			for (int i = 0; i < data.Count; ++i)
			{
				// Non-string items are skipped, so ["a", 1, "b"] gives ["a", "b"] and true.
				if (data[i] != null && data[i].IsString)
				{
					value.Add((string)data[i]);
				}
			}

			return true;
		}

		// An X2JSON table is { "header": [column names...], "data": [[row values...]...] }: maps each column name to its index.
		public static Dictionary<string, int> GetX2JSONHeaderMap(JsonData table)
		{
			Dictionary<string, int> headerMap = new Dictionary<string, int>();
			JsonData header;
			if (GetJsonData(table, "header", out header) && header.IsArray)
			{
				for (int i = 0; i < header.Count; ++i)
				{
					if (header[i] != null && header[i].IsString)
					{
						// A repeated column name keeps its last index: ["id", "id"] maps id to 1.
						headerMap[(string)header[i]] = i;
					}
				}
			}
			else
			{
				// Without a header the map is empty, so looking up a column by name finds nothing.
				Logging.Log(Logging.Level.Error, typeof(Utils).Name, "X2JSON table without a header row.");
			}

			return headerMap;
		}

		#endregion

		#region Time

		public static double ConvertDateTimeToSeconds(DateTime dateTime)
		{
			return (dateTime - _Epoch).TotalSeconds;
		}

		#endregion
	}
}
