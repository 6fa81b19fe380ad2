// Working replacement for LitJson's JsonWriter: writes JSON text into a StringBuilder, compact or pretty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LitJson
{
	/// <summary>
	/// Misuse, such as a value with no property name, a second root value or a close that doesn't
	/// match, throws InvalidOperationException in this stub, where LitJson throws JsonException.
	/// </summary>
	public class JsonWriter
	{
		private class Scope
		{
			public bool IsObject;
			public int Count;
			public bool HasName;
		}

		private readonly StringBuilder _Builder;
		private readonly Stack<Scope> _Scopes = new Stack<Scope>();
		private bool _HasRoot;

		public JsonWriter(StringBuilder builder)
		{
			_Builder = builder;
		}

		public bool PrettyPrint { get; set; }

		public void WriteObjectStart()
		{
			BeginValue();
			_Builder.Append('{');
			_Scopes.Push(new Scope { IsObject = true });
		}

		public void WriteObjectEnd()
		{
			End(true, '}');
		}

		public void WriteArrayStart()
		{
			BeginValue();
			_Builder.Append('[');
			_Scopes.Push(new Scope { IsObject = false });
		}

		public void WriteArrayEnd()
		{
			End(false, ']');
		}

		public void WritePropertyName(string name)
		{
			if (_Scopes.Count == 0 || !_Scopes.Peek().IsObject || _Scopes.Peek().HasName)
			{
				throw new InvalidOperationException("JsonWriter: a property name must be written inside an object, before its value.");
			}
			Scope scope = _Scopes.Peek();
			if (scope.Count++ > 0)
			{
				_Builder.Append(',');
			}
			NewLine();
			AppendString(name);
			_Builder.Append(PrettyPrint ? ": " : ":");
			scope.HasName = true;
		}

		public void Write(string value)
		{
			BeginValue();
			if (value == null)
			{
				_Builder.Append("null");
			}
			else
			{
				AppendString(value);
			}
		}

		public void Write(bool value)
		{
			BeginValue();
			_Builder.Append(value ? "true" : "false");
		}

		public void Write(int value)
		{
			BeginValue();
			_Builder.Append(value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(long value)
		{
			BeginValue();
			_Builder.Append(value.ToString(CultureInfo.InvariantCulture));
		}

		// A double keeps a decimal point so it reads back as a double; NaN and infinities become strings to keep the text valid JSON.
		public void Write(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				Write(value.ToString(CultureInfo.InvariantCulture));
				return;
			}
			BeginValue();
			string text = value.ToString("R", CultureInfo.InvariantCulture);
			_Builder.Append(text);
			if (text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
			{
				_Builder.Append(".0");
			}
		}

		public override string ToString()
		{
			return _Builder.ToString();
		}

		private void BeginValue()
		{
			if (_Scopes.Count == 0)
			{
				if (_HasRoot)
				{
					throw new InvalidOperationException("JsonWriter: the document already has its value.");
				}
				_HasRoot = true;
				return;
			}
			Scope scope = _Scopes.Peek();
			if (scope.IsObject)
			{
				if (!scope.HasName)
				{
					throw new InvalidOperationException("JsonWriter: a value inside an object needs a property name first.");
				}
				scope.HasName = false;
				return;
			}
			if (scope.Count++ > 0)
			{
				_Builder.Append(',');
			}
			NewLine();
		}

		private void End(bool isObject, char close)
		{
			if (_Scopes.Count == 0 || _Scopes.Peek().IsObject != isObject || _Scopes.Peek().HasName)
			{
				throw new InvalidOperationException("JsonWriter: '" + close + "' doesn't close the open scope.");
			}
			Scope scope = _Scopes.Pop();
			if (scope.Count > 0)
			{
				NewLine();
			}
			_Builder.Append(close);
		}

		private void NewLine()
		{
			if (PrettyPrint)
			{
				_Builder.Append('\n');
				_Builder.Append(' ', _Scopes.Count * 4);
			}
		}

		private void AppendString(string value)
		{
			_Builder.Append('"');
			foreach (char c in value)
			{
				switch (c)
				{
					case '"': _Builder.Append("\\\""); break;
					case '\\': _Builder.Append("\\\\"); break;
					case '\n': _Builder.Append("\\n"); break;
					case '\r': _Builder.Append("\\r"); break;
					case '\t': _Builder.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							_Builder.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							_Builder.Append(c);
						}
						break;
				}
			}
			_Builder.Append('"');
		}
	}
}
