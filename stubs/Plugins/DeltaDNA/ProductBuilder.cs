// Stand-in for the DeltaDNA SDK's ProductBuilder: the real currency, virtual currencies and items
// of a transaction or reward, in the layout the SDK sends.
using System.Collections.Generic;

namespace DeltaDNA
{
	public class ProductBuilder
	{
		private Dictionary<string, object> realCurrency;
		private readonly List<Dictionary<string, object>> virtualCurrencies = new List<Dictionary<string, object>>();
		private readonly List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();

		/// <summary>Sets the real currency (amount in the currency's minor units).</summary>
		public ProductBuilder AddRealCurrency(string currencyType, int currencyAmount)
		{
			realCurrency = new Dictionary<string, object>
			{
				{ "realCurrencyType", currencyType },
				{ "realCurrencyAmount", currencyAmount },
			};
			return this;
		}

		public ProductBuilder AddVirtualCurrency(string currencyName, string currencyType, int currencyAmount)
		{
			virtualCurrencies.Add(new Dictionary<string, object>
			{
				{ "virtualCurrency", new Dictionary<string, object>
					{
						{ "virtualCurrencyName", currencyName },
						{ "virtualCurrencyType", currencyType },
						{ "virtualCurrencyAmount", currencyAmount },
					}
				},
			});
			return this;
		}

		public ProductBuilder AddItem(string itemName, string itemType, int itemAmount)
		{
			items.Add(new Dictionary<string, object>
			{
				{ "item", new Dictionary<string, object>
					{
						{ "itemName", itemName },
						{ "itemType", itemType },
						{ "itemAmount", itemAmount },
					}
				},
			});
			return this;
		}

		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			if (realCurrency != null)
			{
				result["realCurrency"] = realCurrency;
			}
			if (virtualCurrencies.Count > 0)
			{
				result["virtualCurrencies"] = virtualCurrencies;
			}
			if (items.Count > 0)
			{
				result["items"] = items;
			}
			return result;
		}

		public override string ToString()
		{
			return MiniJSON.Json.Serialize(ToDictionary());
		}
	}
}
