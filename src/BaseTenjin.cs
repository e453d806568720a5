/*
 * Abstract ScriptableObject contract for an analytics backend: subclasses implement setup with an
 * API key, connecting, sending named events with optional JSON, and recording purchase
 * transactions.
 */
using UnityEngine;

public abstract class BaseTenjin : ScriptableObject
{
	protected string apiKey;

	public abstract void Init(string apiKey);

	public abstract void Connect();

	public abstract void SendEvent(string eventName);

	public abstract void SendEvent(string eventName, string json);

	public abstract void Transaction(string productId, string currencyCode, int quantity, double unitPrice);

	public string ApiKey
	{
		get
		{
			return(apiKey);
		}
		set
		{
			apiKey = value;
		}
	}
}
