// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types (ObscuredInt, ObscuredFloat,
// ObscuredString): each keeps its value XOR-ed with a key of its own, so the plain value does not
// sit in memory, and converts to and from the plain type both ways. Arithmetic and comparisons
// run on the plain value through those conversions.
using System;
using System.Threading;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	internal static class ObscuredKeys
	{
		private static int seed = Environment.TickCount;

		/// <summary>A fresh non-zero key for each stored value.</summary>
		internal static int Next()
		{
			int key = Interlocked.Add(ref seed, 0x5bd1e995) * 31 + 0x2f6b;
			return key == 0 ? 0x2f6b : key;
		}
	}

	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>, IFormattable
	{
		// default(ObscuredInt) has key 0 and hidden 0, so it holds 0.
		private int currentCryptoKey;
		private int hiddenValue;

		private ObscuredInt(int value)
		{
			currentCryptoKey = ObscuredKeys.Next();
			hiddenValue = value ^ currentCryptoKey;
		}

		private int Value { get { return hiddenValue ^ currentCryptoKey; } }

		public static implicit operator ObscuredInt(int value)
		{
			return new ObscuredInt(value);
		}

		public static implicit operator int(ObscuredInt value)
		{
			return value.Value;
		}

		public bool Equals(ObscuredInt other)
		{
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredInt && Equals((ObscuredInt)obj);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public int CompareTo(ObscuredInt other)
		{
			return Value.CompareTo(other.Value);
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public string ToString(string format, IFormatProvider provider)
		{
			return Value.ToString(format, provider);
		}
	}

	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>, IFormattable
	{
		// The float's bits XOR-ed with the key; default(ObscuredFloat) holds 0.
		private int currentCryptoKey;
		private int hiddenValue;

		private ObscuredFloat(float value)
		{
			currentCryptoKey = ObscuredKeys.Next();
			hiddenValue = BitConverter.SingleToInt32Bits(value) ^ currentCryptoKey;
		}

		private float Value { get { return BitConverter.Int32BitsToSingle(hiddenValue ^ currentCryptoKey); } }

		public static implicit operator ObscuredFloat(float value)
		{
			return new ObscuredFloat(value);
		}

		public static implicit operator float(ObscuredFloat value)
		{
			return value.Value;
		}

		public bool Equals(ObscuredFloat other)
		{
			return Value.Equals(other.Value);
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredFloat && Equals((ObscuredFloat)obj);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public int CompareTo(ObscuredFloat other)
		{
			return Value.CompareTo(other.Value);
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public string ToString(string format, IFormatProvider provider)
		{
			return Value.ToString(format, provider);
		}
	}

	/// <summary>A string kept with each char XOR-ed with a key; null converts to null.</summary>
	[Serializable]
	public sealed class ObscuredString : IEquatable<ObscuredString>
	{
		private readonly char currentCryptoKey;
		private readonly char[] hiddenValue;

		private ObscuredString(string value)
		{
			currentCryptoKey = (char)(ObscuredKeys.Next() & 0x7fff | 0x100);
			hiddenValue = value.ToCharArray();
			for (int index = 0; index < hiddenValue.Length; index++)
			{
				hiddenValue[index] ^= currentCryptoKey;
			}
		}

		private string Value
		{
			get
			{
				char[] plain = new char[hiddenValue.Length];
				for (int index = 0; index < plain.Length; index++)
				{
					plain[index] = (char)(hiddenValue[index] ^ currentCryptoKey);
				}
				return new string(plain);
			}
		}

		public static implicit operator ObscuredString(string value)
		{
			return value == null ? null : new ObscuredString(value);
		}

		public static implicit operator string(ObscuredString value)
		{
			return ReferenceEquals(value, null) ? null : value.Value;
		}

		public static bool operator ==(ObscuredString a, ObscuredString b)
		{
			return string.Equals((string)a, (string)b, StringComparison.Ordinal);
		}

		public static bool operator !=(ObscuredString a, ObscuredString b)
		{
			return !(a == b);
		}

		public bool Equals(ObscuredString other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			ObscuredString other = obj as ObscuredString;
			if (!ReferenceEquals(other, null))
			{
				return Equals(other);
			}
			string text = obj as string;
			return text != null && string.Equals(Value, text, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value;
		}
	}
}
