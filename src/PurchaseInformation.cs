/// <summary>
/// What a rewarded real-money purchase was: the store's product id, the price paid in the
/// player's currency, that currency, and the amount in dollars from the store data.
/// </summary>
public class PurchaseInformation
{
	public readonly string ProductId;

	public readonly double Price;

	public readonly string CurrencyCode;

	/// <summary>
	/// The dollar price, so purchases made in different currencies compare.
	/// </summary>
	public readonly double Amount;

	public PurchaseInformation(string productId, double price, string currencyCode, double amount)
	{
		ProductId = productId;
		Price = price;
		CurrencyCode = currencyCode;
		Amount = amount;
	}
}
