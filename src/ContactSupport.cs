/*
 * Opens the device's mail client with a support request filled in with the player's name and
 * level, plus device, graphics, OS and client version details.
 */
using UnityEngine;
public class ContactSupport : MonoBehaviour
{
	#region Action

	void OnClick()
	{
		string address = "support@studio.example";
		// Closes the current in-game panel before switching to the mail app.
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		string subject = SupportURLCoding("Support request");
		string body = SupportURLCoding(
			"--- Reporter Info ---"
			+ "\nNick Name:    " + GameManager.Instance.GetPlayerName()
			+ "\nPlayer infos:    " + GameManager.Instance.GetPlayerLevel() + " / " + GameManager.Instance.GetPlayerLevel()
			+ "\nDevice infos:    " + SystemInfo.deviceModel + " / " + SystemInfo.deviceType + " / " + SystemInfo.systemMemorySize + " MB"
			+ "\nGraphic infos:    " + SystemInfo.graphicsDeviceID + " / " + SystemInfo.graphicsDeviceName + " / " + SystemInfo.graphicsDeviceVendor + " / " + SystemInfo.graphicsMemorySize + " MB / "
								 + SystemInfo.maxTextureSize + "\nOS:    " + SystemInfo.operatingSystem

			+ "\nVersion infos:    " + NetworkManager.m_ClientVersion + " / " + Application.bundleIdentifier
			+ "\n--- Reporter Info ---"
			+ "\n\n");

		Application.OpenURL("mailto:" + address + "?subject=" + subject + "&body=" + body);
	}
	string SupportURLCoding(string value)
	{
		return WWW.EscapeURL(value).Replace("+", "%20");
	}
	#endregion Action
}
