using UnityEngine;

using System.Collections.Generic;

// ------------------------------------------------------------------------------
// Used to convert enums from the PlayerModule to display nice names.
// ------------------------------------------------------------------------------

public static class ElementLookup
{
	// map the eHUDElement items from the playerModule to a string nice to display on GUI
	public static Dictionary<eHUDElement, string> elementToString = new Dictionary<eHUDElement, string>
	{
		{ eHUDElement.NONE, string.Empty }
	};


	// ------------------------------------------------------------------------
	public static string GetName( eHUDElement dt )
	{
		// Elements without an entry map to an empty string, just as UNKNOWN does.
		string val;
		if( elementToString.TryGetValue( dt, out val ) ) return val;
		
		return string.Empty;
	}
}
