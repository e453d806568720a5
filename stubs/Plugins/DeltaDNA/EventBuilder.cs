// Stand-in for the DeltaDNA SDK's EventBuilder: the parameters of one analytics event, kept as a
// dictionary (nested EventBuilders and ProductBuilders become dictionaries).
using System.Collections.Generic;

namespace DeltaDNA
{
	public class EventBuilder
	{
		private readonly Dictionary<string, object> dict = new Dictionary<string, object>();

		/// <summary>Sets a parameter; a null value is left out, as the collect service refuses it.</summary>
		public EventBuilder AddParam(string key, object value)
		{
			if (value == null)
			{
				return this;
			}
			if (value is EventBuilder)
			{
				value = ((EventBuilder)value).ToDictionary();
			}
			else if (value is ProductBuilder)
			{
				value = ((ProductBuilder)value).ToDictionary();
			}
			dict[key] = value;
			return this;
		}

		public Dictionary<string, object> ToDictionary()
		{
			return dict;
		}

		public override string ToString()
		{
			return MiniJSON.Json.Serialize(dict);
		}
	}
}
