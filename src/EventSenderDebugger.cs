/*
 * Debug backend that formats each non-null general or IAP event as "MentalEvent: (...)" and hands
 * the text to WriteToFile. User changes are ignored.
 */
using UnityEngine;

public class EventSenderDebugger : EventSender
{
	public override void Send(EMEvent eventData)
	{
		if (eventData == null)
		{
			return;
		}
		string text = "MentalEvent: (" + eventData.ToString() + ")";
		this.WriteToFile(text);
	}

	public override void SendIAP(EMEvent eventData)
	{
		if (eventData == null)
		{
			return;
		}
		string text = "MentalEvent: (" + eventData.ToString() + ")";
		this.WriteToFile(text);
	}

	public override void SetUser(string userID, string appName, string appVersion)
	{
	}

	private void WriteToFile(string text)
	{
	}

	public string logToFile;
}
