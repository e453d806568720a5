/*
 * Compares UnitTypes values directly and hashes each to its underlying integer; one shared
 * Instance serves all callers.
 */
using System.Collections.Generic;

using UnityEngine;



internal sealed class UnitTypeComparer : System.Collections.Generic.IEqualityComparer<UnitTypes> {
    public static readonly UnitTypeComparer Instance = new UnitTypeComparer();
    public bool Equals(UnitTypes x, UnitTypes y) {
        return x == y;
    }
    public int GetHashCode(UnitTypes unitType) {
        return (int)unitType;
    }
}
