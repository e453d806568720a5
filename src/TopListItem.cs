using UnityEngine;

/// <summary>
/// One player row of a top list or of the player search: name, notoriety, position and the emblem
/// of the player's tribe. A click opens the player's profile; the visit button works only for a
/// player with a lighthouse.
/// </summary>
public class TopListItem : MonoBehaviour
{
	public UILabel ClanNameLabel;
	public UILabel ClanNotorietyLabel;
	public UILabel ClanPositionLabel;
	public UISprite ClanIcon;
	public UISprite ClanEdge;
	public UISprite ClanSymbol;
	public GameObject BGGrey;
	public GameObject BGMe;
	public LoadFriendStronghold visitScript;
	public UIButton visitButton;

	public string PlayerId = string.Empty;
	public BaseTribePanel parentPanel;

	/// <summary>
	/// Sets up the visit button for the row's player; rank is the row's place in the list, -1 for
	/// none.
	/// </summary>
	public void SetupInfo(bool hasLighthouse, string playerName, int rank)
	{
		// A stronghold can be visited from level 2 of its lighthouse, and never one's own.
		bool canVisit = hasLighthouse && GameManager.Instance != null && !GameManager.Instance.IsMe(PlayerId);
		if (visitButton)
		{
			visitButton.isEnabled = canVisit;
		}
		if (visitScript && canVisit)
		{
			visitScript.SetData(PlayerId, playerName, false, "Stronghold_Var_01");
			visitScript.SetSource(PirateEventCreator.VisitSource.Toplist);
		}
		if (ClanPositionLabel && rank >= 0)
		{
			ClanPositionLabel.text = rank.ToString();
		}
	}

	private void OnClick()
	{
		if (string.IsNullOrEmpty(PlayerId))
		{
			return;
		}
		if (parentPanel)
		{
			parentPanel.OpenPlayerProfile(PlayerId);
		}
		else if (GUIManager.Instance)
		{
			GUIManager.Instance.ShowProfile(PlayerId, PanelContainer.ContainerID.PLAYERPROFILE);
		}
	}
}
