/*
 * Immutable generic pair with value equality. Equals and GetHashCode both go through each type's
 * default EqualityComparer, so pairs that are equal by value hash alike and work as dictionary
 * keys.
 */
using System;
using System.Collections.Generic;

internal sealed class Pair<T0, T1>
{
	private readonly T0 first;
	private readonly T1 second;

	[global::System.Diagnostics.DebuggerHidden]
	public Pair(T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	public T0 First()
	{
		return this.first;
	}

	public T1 Second()
	{
		return this.second;
	}

	[global::System.Diagnostics.DebuggerHiddenAttribute]
	public override bool Equals(object obj)
	{
		// Null, or a Pair with different type arguments, compares unequal.
		Pair<T0, T1> other = obj as Pair<T0, T1>;
		if (other == null)
		{
			return false;
		}
		return EqualityComparer<T0>.Default.Equals(this.first, other.first) && EqualityComparer<T1>.Default.Equals(this.second, other.second);
	}

	[global::System.Diagnostics.DebuggerHiddenAttribute]
	public override int GetHashCode()
	{
		// Combines the two element hashes by xor and multiply, then mixes them with shifts.
		// Products wrap on overflow in the default unchecked context, and null elements hash as 0.
		int num = ((-2128831035 ^ EqualityComparer<T0>.Default.GetHashCode(this.first)) * 16777619 ^ EqualityComparer<T1>.Default.GetHashCode(this.second)) * 16777619;
		num += num << 13;
		num ^= num >> 7;
		num += num << 3;
		num ^= num >> 17;
		num += num << 5;
		return num;
	}

	[global::System.Diagnostics.DebuggerHiddenAttribute]
	public override string ToString()
	{
		string[] array = new string[6];
		array[0] = "{";
		array[1] = " <>__TranspIdent1 = ";
		// Null elements print as empty text, so a pair of 2 and null prints nothing after "units =
		// ".
		array[2] = (this.first != null) ? this.first.ToString() : string.Empty;
		array[3] = ", units = ";
		array[4] = (this.second != null) ? this.second.ToString() : string.Empty;
		array[5] = " }";
		return string.Concat(array);
	}
}
