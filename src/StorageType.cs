/*
 * Bit flags for storage kinds, so Gold | Rum gives 3, meaning both.
 */
using System;

[Flags]
public enum StorageType
{
	None	= 0,
	Gold	= 1,
	Rum		= 2
}
