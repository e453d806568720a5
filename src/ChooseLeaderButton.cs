/// <summary>
/// A leader slot in the leader shop that shows a disabled label for NONE or coming-soon leaders and
/// otherwise shows the enabled sprites, highlights itself when it is the tab's selected leader, and
/// on click asks the tab to show that leader's model.
/// </summary>
public class ChooseLeaderButton : UnityEngine.MonoBehaviour
{
	UnityEngine.Transform myTransform;
	public UnitTypes leaderType;

	public LeaderShopLeaderTab leaderTab;

	public UISprite highlight;
	public UISprite background;
	public UISprite grayOut;
	public UISprite lockIcon;

	public UILabel text;
	public UIButton button;

	/// <summary>
	/// Looks up the transform on first access and caches it.
	/// </summary>
	public UnityEngine.Transform cachedTransform { get { if (!myTransform) myTransform = transform; return myTransform; } }

	void OnEnable()
	{
		TutorialElement element = GetComponent<TutorialElement>();

		// Points any tutorial step on this button at this slot's leader type.
		if (element != null)
			element.descriptor.unitType = leaderType;

		Refresh();
	}

	public void Refresh()
	{

        BuyStates leaderState = LeaderManager.Instance.GetLeaderState(leaderType);
		// UnitTypes.NONE or coming-soon leaders show a disabled slot with the label text instead
		// of the sprites.
		if (leaderType == UnitTypes.NONE || leaderState == BuyStates.COMINGSOON)
		{
			if (button != null)
				button.isEnabled = false;
			EnableSprites(false);
			text.enabled = true;
			lockIcon.enabled = false;
		}
		else
		{
			if (button != null)
				button.isEnabled = true;
			EnableSprites(true);
			text.enabled = false;
			lockIcon.enabled = false;
		}

		// A coming-soon or NONE slot is never highlighted, even if the tab has it selected.
		if (leaderTab.selectedLeader == leaderType 
			&& leaderState != BuyStates.COMINGSOON 
			&& leaderType != UnitTypes.NONE)
			NGUITools.SetActive(highlight.gameObject, true);
		else
			NGUITools.SetActive(highlight.gameObject, false);
	}

	void OnClick()
	{
		if (leaderTab)
			leaderTab.RefreshLeaderModel(leaderType);
	}

	void EnableSprites(bool value)
	{
		// The label is shown exactly when the sprites are hidden.
		NGUITools.SetActive(text.gameObject, !value);

		if(button!=null)
			background.color = (value == false ? new UnityEngine.Vector4(0.5f,0.5f,0.5f,0.5f) : UnityEngine.Color.white) ;

		if(background)
			background.enabled = value;
		if(grayOut)
			grayOut.enabled = !value;
	}
}
