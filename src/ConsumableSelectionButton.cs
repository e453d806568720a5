/*
 * Tab button that reports its category to ParentPanel on click. Setting Selected shows or hides
 * the SelectedBG child and recolors the Label child.
 */
using UnityEngine;

public class ConsumableSelectionButton : UIButton
{
	public BuildingMadAlchemist ParentPanel;
	public PowerupCategory category;
	GameObject highlightBG;
	public bool Selected
	{
		get
		{
			return selected;
		}
		set
		{
			selected = value;
			UpdateState();
		}
	}

	bool selected;

	public GameObject DefaultTab;
	public GameObject GangConsumableTab;
	public UISprite DefaultImage;
	public UISprite DefaultIcon;
	UILabel label;

	/// <summary>
	/// Can run before Start because null child references are skipped. Start calls it again once
	/// they are found.
	/// </summary>
	void UpdateState()
	{
		if (Selected)
		{
			if (highlightBG)
			{
				NGUITools.SetActive(highlightBG, true);
			}
			if (label)
			{
				label.color = new Color(1, 0.88627453f, 0.24313726f);
			}
		}
		else
		{
			if (highlightBG)
			{
				NGUITools.SetActive(highlightBG, false);
			}
			if (label)
			{
				label.color = Color.white;
			}
		}
		base.UpdateColor(true);
	}

	/// <summary>
	/// These empty overrides stop the base button's hover and press handling, so its look changes
	/// only through Selected.
	/// </summary>
	protected override void OnHover(bool isOver)
	{
	}

	protected override void OnPress(bool isPressed)
	{
	}

	void Start()
	{

		Transform bg= transform.FindChild("SelectedBG");
		if (bg)
		{
			highlightBG = bg.gameObject;
		}
		Transform trs = transform.FindChild("Label");
		label = trs != null ? trs.GetComponent<UILabel>() : null;
		var tutorialElement = GetComponent<TutorialElement>();
		if (tutorialElement)
		{
			// Tags the tutorial descriptor with this tab's category.
			tutorialElement.descriptor.powerupCategory = category;
		}
		if (!mInitDone)
		{
			OnInit();
		}
		UpdateState();
	}

	protected override void OnClick()
	{
		if (ParentPanel)
		{
			ParentPanel.SelectCategory(category);
		}
	}
}
