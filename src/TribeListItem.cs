using UnityEngine;


public class TribeListItem : BaseTribePanel
{

	#region Variables.
	private string tribeId;
	public string TribeId{
		get{ return tribeId; }
		set{ tribeId =  value; } 
	}
	// Parent Panel Reference
	public BaseTribePanel parentPanel;
	// Member Buttons
	public GameObject MoreButton;
	public UISprite moreButtonBackgroundSprite;
	public UILabel moreButtonLabel;
	public GameObject MeObject;
	// MEMBER LABELS
	public UILabel ClanNameLabel;
	public UILabel ClanNotorietyLabel;
	public UILabel ClanRankLabel;
	public UILabel ClanMemberLabel;
	public GangLogo Logo;
	public UISprite top3Icon;
	public UISprite type;
	public UISprite BG;
	#endregion


	#region Monobehaviour.
	void Awake()
	{

	}
	void OnDestroy()
	{
		// Clears the click handler so the listener no longer refers to this row after it is
		// destroyed.
		UIEventListener.Get(MoreButton).onClick = null;
	}
	#endregion

	public void Init(int Position)
	{
		// Button.
		UIEventListener.Get(MoreButton).onClick = null;
		// The handler is cleared before adding so repeated Init calls on a reused row leave
		// exactly one click handler.
		UIEventListener.Get(MoreButton).onClick += new UIEventListener.VoidDelegate(
			delegate(GameObject go)
		{
			GUIManager.Instance.ShowProfile(TribeId, PanelContainer.ContainerID.GANGPROFILE);// when click more button.
		});
		if(top3Icon != null)
		{
			// Position is 1-based; only 1 to 3 get a badge, and any other value, including 0 or
			// negative, hides it.
			switch (Position)
			{
			case 1:// when the tribe is on first place.
				top3Icon.spriteName = "list_position_1";
				top3Icon.enabled = true;
				break;
			case 2: // when the tribe is on second place.
				top3Icon.spriteName = "list_position_2";
				top3Icon.enabled = true;
				break;
			case 3: // when the tribe is on third place.
				top3Icon.spriteName = "list_position_3";
				top3Icon.enabled = true;
				break;
			default:
				top3Icon.enabled = false;
				break;
			}
		}
	}

	
}
