using System.Collections.Generic;

/// <summary>
/// Compares enum values directly; the hash is the underlying value. Reuse the stateless Default.
/// </summary>
internal sealed class PowerupTypeEqualityComparer : IEqualityComparer<PowerupType>
{
	public static readonly PowerupTypeEqualityComparer Default = new PowerupTypeEqualityComparer();

	public bool Equals(PowerupType x, PowerupType y)
	{
		return x == y;
	}

	public int GetHashCode(PowerupType type)
	{
		return (int)type;
	}
}
