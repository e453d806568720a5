/*
 * Compares UpgradeType values with == and hashes each one by its integer value, through one shared
 * stateless Instance.
 */
using System.Collections.Generic;

internal sealed class UpgradeTypeComparer : IEqualityComparer<UpgradeType>
{
	public static readonly UpgradeTypeComparer Instance = new UpgradeTypeComparer();

	public bool Equals(UpgradeType x, UpgradeType y)
	{
		return x == y;
	}

	public int GetHashCode(UpgradeType type)
	{
		return (int)type;
	}
}
