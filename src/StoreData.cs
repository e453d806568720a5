/// <summary>
/// Describes one store product: its price in a StoreCurrency along with formatted and dollar
/// prices, the InGameCurrency type and amount it yields, display and ordering fields, and offer,
/// cooldown and chest details.
/// </summary>
public class StoreData
{
	public string 			productId;
	public StoreCurrency 	currency;
	public float 			price;
	public string			formattedPrice;
	public float			dollarPrice;
	public InGameCurrency	yieldType;
	public int 				yield;
	public string			localizationKey;
	public int				priority;
    public string           currencyCode;
	public bool 			showInStore;
    public string			fuseboxxKey;
	public int				duration;
    public bool             offer;
    public int              cooldown;
    public string           chest;
    public ChestDetails     chestDetails;
}
