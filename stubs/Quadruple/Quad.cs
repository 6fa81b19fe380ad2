// Working replacement for Quadruple.Quad: a big-number value backed by a double (the game names nothing past 1e303).
using System;
using System.Globalization;

namespace Quadruple
{
	public struct Quad : IEquatable<Quad>, IComparable<Quad>
	{
		public static readonly Quad Zero = new Quad(0d);

		private readonly double _Value;

		private Quad(double value)
		{
			_Value = value;
		}

		// int, long and float reach this through their standard conversion to double.
		public static implicit operator Quad(double value)
		{
			return new Quad(value);
		}

		// Implicit, as the game passes a Quad where a double is wanted; (int), (long) and (float) casts truncate as a double's would.
		public static implicit operator double(Quad value)
		{
			return value._Value;
		}

		public static Quad operator +(Quad a, Quad b) { return new Quad(a._Value + b._Value); }
		public static Quad operator -(Quad a, Quad b) { return new Quad(a._Value - b._Value); }
		public static Quad operator *(Quad a, Quad b) { return new Quad(a._Value * b._Value); }
		public static Quad operator /(Quad a, Quad b) { return new Quad(a._Value / b._Value); }
		public static Quad operator %(Quad a, Quad b) { return new Quad(a._Value % b._Value); }
		public static Quad operator -(Quad a) { return new Quad(-a._Value); }

		public static bool operator ==(Quad a, Quad b) { return a._Value == b._Value; }
		public static bool operator !=(Quad a, Quad b) { return a._Value != b._Value; }
		public static bool operator <(Quad a, Quad b) { return a._Value < b._Value; }
		public static bool operator >(Quad a, Quad b) { return a._Value > b._Value; }
		public static bool operator <=(Quad a, Quad b) { return a._Value <= b._Value; }
		public static bool operator >=(Quad a, Quad b) { return a._Value >= b._Value; }

		// Natural logarithm.
		public static double Log(Quad value)
		{
			return Math.Log(value._Value);
		}

		public static Quad Pow(Quad value, double exponent)
		{
			return new Quad(Math.Pow(value._Value, exponent));
		}

		public static Quad Truncate(Quad value)
		{
			return new Quad(Math.Truncate(value._Value));
		}

		public static Quad Parse(string text)
		{
			return new Quad(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		public override string ToString()
		{
			return _Value.ToString("R", CultureInfo.InvariantCulture);
		}

		public bool Equals(Quad other)
		{
			return _Value.Equals(other._Value);
		}

		public override bool Equals(object obj)
		{
			return obj is Quad && Equals((Quad)obj);
		}

		public override int GetHashCode()
		{
			return _Value.GetHashCode();
		}

		public int CompareTo(Quad other)
		{
			return _Value.CompareTo(other._Value);
		}
	}
}
