/// <summary>
/// One boost of the buff shop as the server's buff table defines it (/buffstats): its id and
/// category, what it raises and by how many percent, its price and how many hours it lasts.
/// </summary>
public struct StaticBuff
{
	public BuffID buffId;
	public BuffCategory buffCategory;
	public buffYieldType yieldType;
	public InGameCurrency resourceType;
	/// <summary>Percent the boost adds, e.g. 25 for +25 %.</summary>
	public int buffYield;
	public int buffPriceResource;
	/// <summary>Hours the boost lasts once bought.</summary>
	public int buffDuration;
	public string buffNameLocalizationId;
	public int buffPriority;
	public int levelReq;

	/// <summary>
	/// An empty boost: no id, no category, nothing raised.
	/// </summary>
	public void Init()
	{
		buffId = BuffID.NONE;
		buffCategory = BuffCategory.NONE;
		yieldType = buffYieldType.NONE;
		resourceType = InGameCurrency.NONE;
		buffYield = 0;
		buffPriceResource = 0;
		buffDuration = 0;
		buffNameLocalizationId = string.Empty;
		buffPriority = 0;
		levelReq = 0;
	}
}
