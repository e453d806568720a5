/*
 * Compares PowerupCategory values by plain equality and hashes each one by its integer value, with
 * a shared Instance for dictionaries and sets.
 */
using System.Collections.Generic;

internal sealed class PowerupCategoryComparer : IEqualityComparer<PowerupCategory>
{
    public static readonly PowerupCategoryComparer Instance = new PowerupCategoryComparer();

    public bool Equals(PowerupCategory _A, PowerupCategory _B)
    {
        PowerupCategory x = _A;
        PowerupCategory y = _B;

        bool returnValue = x == y;

        return returnValue;
    }

    public int GetHashCode(PowerupCategory obj)
    {
        PowerupCategory x = obj;

        int returnValue = (int)x;

        return returnValue;
    }
}
