/*
 * Shows a gift message carried by a building, titled with the author's name, and closes when the
 * friend element is clicked. Closing hides the current panel and removes the building, through
 * BuildingManager on the player's stronghold and by plain object destruction elsewhere.
 */
using UnityEngine;

public class ReceiveMessageDialog : MonoBehaviour
{
	public UILabel titleLabel;

	public UILabel textLabel;

	public LoadFriendStronghold loadFriend;

	private Building focusBuilding;

	public void Init(Building message)
	{
		focusBuilding = message;
		// The "{X}" placeholder in the localized title is replaced with the author's name.
		titleLabel.text = Language.Get("VALENTINE_GIFT_FROM", "Events").Replace("{X}", focusBuilding.Data.messageAuthorName);
		textLabel.text = focusBuilding.Data.messageText;
		loadFriend.SetData(focusBuilding.Data.messageAuthor, focusBuilding.Data.messageAuthorName, false, "Stronghold_Var_01");
		UIEventListener.Get(loadFriend.gameObject).onClick += OKClicked;
	}

	public void OKClicked(GameObject go)
	{
		GameManager.Instance.recieveMessageDestroy = true;
		CloseWindow();
	}

	public void CloseWindow()
	{
		GUIManager.Instance.HideCurrentInGamePanel();
		if (focusBuilding != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
		{
			BuildingManager.Instance.DestroyBuilding(focusBuilding);
		}
		else
		{
			Object.Destroy(focusBuilding.gameObject);
		}
	}
}
