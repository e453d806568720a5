/// <summary>
/// A store product as the analytics transaction record describes it: SKU, price shown and paid,
/// currency, title, description, the order id and the event it came from.
/// </summary>
public class IAPItem
{
	public string iapSKU = string.Empty;

	public string iapPriceDisplay = string.Empty;

	public float iapPrice;

	public string iapCurrencyCode = string.Empty;

	public string iapTitle = string.Empty;

	public string iapDescription = string.Empty;

	public string orderId = string.Empty;

	public string productEvent = string.Empty;
}
