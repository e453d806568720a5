using System.Collections.Generic;

/// <summary>
/// A price in one or more in-game currencies, in the order they were set. A currency that is not
/// listed costs nothing.
/// </summary>
public class PriceData
{
	public List<Tuple<InGameCurrency, int>> currencyPrices = new List<Tuple<InGameCurrency, int>>();

	/// <summary>
	/// Sets the amount of one currency, replacing an amount set before.
	/// </summary>
	public void Set(InGameCurrency currency, int amount)
	{
		for (int i = 0; i < currencyPrices.Count; i++)
		{
			if (currencyPrices[i].First == currency)
			{
				currencyPrices[i] = new Tuple<InGameCurrency, int>(currency, amount);
				return;
			}
		}
		currencyPrices.Add(new Tuple<InGameCurrency, int>(currency, amount));
	}

	/// <summary>
	/// The amount of one currency; 0 when it is not part of the price.
	/// </summary>
	public int Get(InGameCurrency currency)
	{
		int amount;
		TryGetPrice(currency, out amount);
		return amount;
	}

	/// <summary>
	/// False, with amount 0, when the currency is not part of the price.
	/// </summary>
	public bool TryGetPrice(InGameCurrency currency, out int amount)
	{
		for (int i = 0; i < currencyPrices.Count; i++)
		{
			if (currencyPrices[i].First == currency)
			{
				amount = currencyPrices[i].Second;
				return true;
			}
		}
		amount = 0;
		return false;
	}

	public void Clear()
	{
		currencyPrices.Clear();
	}

	/// <summary>
	/// Whether the player holds every currency of the price.
	/// </summary>
	public bool HasEnough()
	{
		return GameManager.Instance.CanAfford(this);
	}

	/// <summary>
	/// Takes the price from the player. Callers check HasEnough first.
	/// </summary>
	public void Use()
	{
		GameManager.Instance.Pay(this);
	}

	/// <summary>
	/// Gives the player back the given share of the price, rounded down: gold and rum, and skulls
	/// and pearls too when includePremium is set.
	/// </summary>
	public void Refund(float share, bool includePremium)
	{
		for (int i = 0; i < currencyPrices.Count; i++)
		{
			InGameCurrency currency = currencyPrices[i].First;
			int amount = (int)(currencyPrices[i].Second * share);
			if (amount <= 0)
			{
				continue;
			}
			switch (currency)
			{
			case InGameCurrency.GOLD:
				GameManager.Instance.AddGold(amount, false);
				break;
			case InGameCurrency.RUM:
				GameManager.Instance.AddRum(amount, false);
				break;
			case InGameCurrency.SKULLS:
				if (includePremium)
				{
					GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + amount);
				}
				break;
			case InGameCurrency.PEARLS:
				if (includePremium)
				{
					GameManager.Instance.ChangePearls(amount, GameManager.PearlSource.GIFT);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Fills needed with each currency the player holds less of than the price, and the amount
	/// missing. True when anything is missing.
	/// </summary>
	public bool GetCurrencyAmountNeeded(ref List<Tuple<InGameCurrency, int>> needed)
	{
		if (needed == null)
		{
			needed = new List<Tuple<InGameCurrency, int>>();
		}
		needed.Clear();
		for (int i = 0; i < currencyPrices.Count; i++)
		{
			InGameCurrency currency = currencyPrices[i].First;
			int balance;
			switch (currency)
			{
			case InGameCurrency.GOLD:
				balance = GameManager.Instance.LocalPlayerGoldAmount();
				break;
			case InGameCurrency.RUM:
				balance = GameManager.Instance.LocalPlayerRumAmount();
				break;
			case InGameCurrency.SKULLS:
				balance = GameManager.Instance.GetSkullAmount();
				break;
			case InGameCurrency.PEARLS:
				balance = GameManager.Instance.GetPearls();
				break;
			default:
				continue;
			}
			int missing = currencyPrices[i].Second - balance;
			if (missing > 0)
			{
				needed.Add(new Tuple<InGameCurrency, int>(currency, missing));
			}
		}
		return needed.Count > 0;
	}
}
