/*
 * Declares five values with NONE fixed at zero; the rest count up from one.
 */
using UnityEngine;

public enum AndroidBackType
{
	NONE = 0,
	DIALOG,
	TAB,
	WINDOW,
	SCREEN,
}
