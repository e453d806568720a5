/// <summary>
/// Currencies a StoreData price uses, SKULLS at 0 through PEARLS at 3.
/// </summary>
public enum StoreCurrency
{
	SKULLS,
	MONEY,
	SPECIAL,
	PEARLS
}
