/*
 * Equality comparer for StoreCategory that compares values directly and uses the underlying
 * integer as the hash.
 */
using System.Collections.Generic;

internal sealed class StoreCategoryComparer : System.Collections.Generic.IEqualityComparer<StoreCategory> {
    public static readonly StoreCategoryComparer Instance = new StoreCategoryComparer();
    public bool Equals(StoreCategory x, StoreCategory y) {
        return x == y;
    }
    public int GetHashCode(StoreCategory category) {
        return (int)category;
    }
}
