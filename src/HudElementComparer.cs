/*
 * Equality comparer for eHUDElement that compares values directly and hashes each one to its
 * underlying integer; for example, a member with value 3 hashes to 3.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

internal sealed class HudElementComparer : System.Collections.Generic.IEqualityComparer<eHUDElement> {
    public static readonly HudElementComparer Instance = new HudElementComparer();
    public bool Equals(eHUDElement x, eHUDElement y) {
        return x == y;
    }
    public int GetHashCode(eHUDElement element) {
        return (int)element;
    }
}
