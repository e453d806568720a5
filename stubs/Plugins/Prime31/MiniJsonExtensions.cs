// Stand-in for Prime31's MiniJsonExtensions: string.listFromJson() and string.dictionaryFromJson()
// turn JSON text into plain values (Dictionary<string, object>, List<object>, string, long,
// double, bool, null) through the plug-ins' one such parser, DeltaDNA's MiniJSON; the wrong kind
// of JSON, or text that is no JSON, gives null.
using System.Collections.Generic;
using DeltaDNA.MiniJSON;

namespace Prime31
{
	public static class MiniJsonExtensions
	{
		public static List<object> listFromJson(this string json)
		{
			return Json.Deserialize(json) as List<object>;
		}

		public static Dictionary<string, object> dictionaryFromJson(this string json)
		{
			return Json.Deserialize(json) as Dictionary<string, object>;
		}
	}
}
