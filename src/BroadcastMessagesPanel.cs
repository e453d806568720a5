/*
 * Shows a message with literal "/n" turned into line breaks, hiding HUD buttons while present.
 */
using UnityEngine;

public class BroadcastMessagesPanel : MonoBehaviour
{
	public UILabel _message;

	internal void SetMessage(string message)
	{
		_message.text = message.Replace("/n", "\n");
	}

	private void Start()
	{
		HUDElement.HideAllHudButtons();
	}

	private void OnDestroy()
	{
		HUDElement.ShowAllHudButtons();
	}
}
