/*
 * Immutable pair of a building and its data with value equality, so it can serve as a dictionary
 * or set key. Equals and GetHashCode both use the default EqualityComparer of each type, so pairs
 * that are equal by value also hash alike.
 */
using System;
using System.Collections.Generic;

internal sealed class BuildingDataPair<T0, T1>
{
	private readonly T0 building;

	private readonly T1 data;

	[global::System.Diagnostics.DebuggerHidden]
	public BuildingDataPair(T0 building, T1 data)
	{
		this.building = building;
		this.data = data;
	}

	public T0 Building()
	{
		return this.building;
	}

	public T1 Data()
	{
		return this.data;
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override bool Equals(object obj)
	{
		// Null, or any object that is not this exact generic type, compares unequal.
		BuildingDataPair<T0, T1> other = obj as BuildingDataPair<T0, T1>;
		if (other == null)
		{
			return false;
		}
		return EqualityComparer<T0>.Default.Equals(this.building, other.building) && EqualityComparer<T1>.Default.Equals(this.data, other.data);
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override int GetHashCode()
	{
		// Folds the two element hashes in by xor and then multiply, and the shift steps below
		// spread the bits. The arithmetic wraps on overflow in the default unchecked context, and
		// a null element hashes as 0.
		int num = ((-2128831035 ^ EqualityComparer<T0>.Default.GetHashCode(this.building)) * 16777619 ^ EqualityComparer<T1>.Default.GetHashCode(this.data)) * 16777619;
		num += num << 13;
		num ^= num >> 7;
		num += num << 3;
		num ^= num >> 17;
		num += num << 5;
		return num;
	}

	[global::System.Diagnostics.DebuggerHidden]
	public override string ToString()
	{
		string[] array = new string[6];
		array[0] = "{";
		array[1] = " building = ";
		// A null element prints as empty text, so a null building with data 5 gives "{ building =
		// , data = 5 }".
		array[2] = (this.building != null) ? this.building.ToString() : string.Empty;
		array[3] = ", data = ";
		array[4] = (this.data != null) ? this.data.ToString() : string.Empty;
		array[5] = " }";
		return string.Concat(array);
	}
}
