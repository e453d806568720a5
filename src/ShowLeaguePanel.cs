/*
 * Sets up the brawl window: HUD buttons stay hidden while it exists, tabs and titles are filled
 * in, and it opens on the end result when the player holds brawl skulls, otherwise on the second
 * tab.
 */
using UnityEngine;

public class ShowLeaguePanel : MonoBehaviour
{
	public UITabGroup TabGroup;

	public UITab Tab1;

	public UITab Tab2;

	public UILabel TitleLabel;

	public UILabel Tab1Label;

	public UILabel Tab2Label;

	public GameObject brawlEndResult;

	public GameObject myBrawl;

	public GameObject divisions;

	public GameObject tabs;

	public GameObject close;

	private void Start()
	{
		HUDElement.HideAllHudButtons();
		if (this.Tab1)
		{
			this.Tab1.TabGroup = this.TabGroup;
			NGUITools.SetActive(this.Tab1.gameObject, true);
		}
		if (this.Tab2)
		{
			this.Tab2.TabGroup = this.TabGroup;
			NGUITools.SetActive(this.Tab2.gameObject, true);
		}
		if (this.TitleLabel)
		{
			this.TitleLabel.text = Language.Get("BRAWL", "Text");
		}
		if (this.Tab1Label)
		{
			this.Tab1Label.text = Language.Get("BRAWL_DIVISIONS", "Text");
		}
		if (this.Tab2Label)
		{
			this.Tab2Label.text = Language.Get("BRAWL_GROUP", "Text");
		}
		if (GameManager.Instance.LocalPlayerData.GetBrawlSkull() > 0)
		{
			this.ShowResult();
		}
		else
		{
			this.ShowBrawl();
		}
	}

	/// <summary>
	/// Pairs with the hide in Start so the HUD buttons return when the window is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		HUDElement.ShowAllHudButtons();
	}

	public void ShowResult()
	{
		this.tabs.SetActive(false);
		this.myBrawl.SetActive(false);
		this.divisions.SetActive(false);
		this.brawlEndResult.SetActive(true);
	}

	/// <summary>
	/// Unlike ShowResult, it does not itself set myBrawl or divisions.
	/// </summary>
	public void ShowBrawl()
	{
		this.tabs.SetActive(true);
		this.brawlEndResult.SetActive(false);
		this.TabGroup.Select(this.Tab2);
	}
}
