/*
 * Shows this button only in development builds outside the BENCHMARK scene. A click posts the
 * label's text to create_message, with the player id in the path.
 */
using UnityEngine;
using System.Collections;

public class CreateNewBroadCastMessage : MonoBehaviour
{
	public UILabel _message;

	void Start()
	{
		if (Config.IsDevelopmentBuild() && Application.loadedLevelName != "BENCHMARK")
		{
			NGUITools.SetActive(gameObject, true);
		}
		else
		{
			NGUITools.SetActive(gameObject, false);
		}
	}

	void OnClick()
	{
		if (Config.IsDevelopmentBuild())
		{
			JSONObject JSON = new JSONObject(JSONObject.Type.OBJECT);

			// Carriage returns are removed and each newline becomes "/n", so "a\r\nb" becomes
			// "a/nb". No reply callback is passed.
			string messageString = _message.text.Replace("\r", string.Empty);
			messageString = messageString.Replace("\n", "/n");
			JSON.AddField("message", messageString);

			NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/create_message/" + GameManager.Instance.GetPlayerId()
				, new Hashtable {
						{ "data", JSON.Print(false)}
				}, null, false, 0));
		}
	}
}
