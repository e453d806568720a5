/*
 * Compares eBuildingType values with == and hashes each one by its integer value, so a value of 3
 * hashes to 3. Instance is one shared stateless comparer.
 */
using System.Collections.Generic;

internal sealed class BuildingTypeComparer : IEqualityComparer<eBuildingType>
{
	public static readonly BuildingTypeComparer Instance = new BuildingTypeComparer();

	public bool Equals(eBuildingType x, eBuildingType y)
	{
		return x == y;
	}

	public int GetHashCode(eBuildingType type)
	{
		return (int)type;
	}
}
