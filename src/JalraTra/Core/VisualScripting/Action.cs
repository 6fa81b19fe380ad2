/*
 * Base for visual-scripting actions: a subclass runs as the Execute coroutine, calls Finish when
 * done and reports outputs through AddResult. Parameters are read from JSON into one dictionary,
 * either as raw JsonData or as the default given for a missing key. The Find methods convert them
 * leniently, giving null, false or 0 for missing or mismatched values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using JalraTra.Core.Common;
using LitJson;

namespace JalraTra.Core.VisualScripting
{
	public abstract class Action : JsonSerializable
	{
		private Dictionary<string, object> _Parameters = new Dictionary<string, object>();

		public Action()
		{
			Reset();
		}

		public string ID { get; private set; }

		public bool IsFinished { get; private set; }

		public Dictionary<string, object> Results { get; private set; }

		#region Public Methods

		public abstract IEnumerator Execute();

		public void Initialize(string id)
		{
			ID = id;
			// Reset clears only the finished flag and the results; parsed parameters stay for the
			// next run.
			Reset();
		}

		public void Reset()
		{
			IsFinished = false;
			Results = new Dictionary<string, object>();
		}

		#endregion

		#region Protected Methods

		protected void Finish()
		{
			IsFinished = true;
		}

		protected void AddResult(string name, object value)
		{
			Results[name] = value;
		}

		// Keeps every value the JSON holds; false when one of the required keys is missing.
		protected bool ParseParameters(JsonData jsonData, string[] requiredParameters)
		{
			if (jsonData != null && jsonData.IsObject)
			{
				for (int i = 0; i < jsonData.Count; ++i)
				{
					if (jsonData[i] != null)
					{
						// Every key is copied, not just the required ones, and a later parse
						// overwrites an earlier value.
						_Parameters[jsonData.KeysList[i]] = jsonData[i];
					}
				}
			}

			for (int i = 0; i < requiredParameters.Length; ++i)
			{
				JsonData value;
				if (!Utils.GetJsonData(jsonData, requiredParameters[i], out value))
				{
					Logging.Log(Logging.Level.Error, this, "Missing required parameter [" + requiredParameters[i] + "].");
					// Stops at the first missing key, after all values were already kept.
					return false;
				}
			}

			return true;
		}

		protected void ParseParameter(JsonData jsonData, string name, object defaultValue)
		{
			JsonData value;
			_Parameters[name] = Utils.GetJsonData(jsonData, name, out value) ? value : defaultValue;
		}

		protected string FindStringParameter(string name)
		{
			object value = FindParameter(name);
			JsonData data = value as JsonData;
			if (data != null)
			{
				return data.IsString ? (string)data : data.ToString();
			}

			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		protected bool FindBoolParameter(string name)
		{
			object value = FindParameter(name);
			JsonData data = value as JsonData;
			if (data != null)
			{
				// Only a JSON boolean counts: the string "true" reads as false.
				return data.IsBoolean && (bool)data;
			}

			return value is bool && (bool)value;
		}

		protected double FindDoubleParameter(string name)
		{
			object value = FindParameter(name);
			JsonData data = value as JsonData;
			if (data != null)
			{
				if (data.IsDouble)
				{
					return (double)data;
				}

				if (data.IsInt)
				{
					return (int)data;
				}

				return data.IsLong ? (long)data : 0.0;
			}

			// A non-JSON default converts: 3 gives 3.0 and true gives 1.0, but the string "3"
			// gives 0.
			return value is IConvertible && !(value is string) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0.0;
		}

		protected int FindIntParameter(string name)
		{
			// Truncates toward zero: 2.7 gives 2.
			return (int)FindDoubleParameter(name);
		}

		protected JsonData FindJSONParameter(string name)
		{
			// A default stored as a plain object, not as JsonData, comes back null.
			return FindParameter(name) as JsonData;
		}

		#endregion

		#region Private Methods

		private object FindParameter(string name)
		{
			object value;
			_Parameters.TryGetValue(name, out value);
			return value;
		}

		#endregion
	}
}
