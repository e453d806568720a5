/// <summary>
/// Only Init does anything, storing the API key; connecting, events and transactions are empty
/// overrides.
/// </summary>
public class IosTenjin : BaseTenjin
{
	public IosTenjin()
	{
	}

	public override void Connect()
	{
	}

	public override void Init(string key)
	{
		this.ApiKey = key;
	}

	public override void SendEvent(string name)
	{
	}

	public override void SendEvent(string name, string data)
	{
	}

	public override void Transaction(string productName, string currencyCode, int i, double d)
	{
	}
}
