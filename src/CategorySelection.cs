using UnityEngine;

/// <summary>
/// A category tab of the construction window. An open tab shows its buildings when clicked; a
/// locked one says which mansion level opens it. Its indicator counts the buildings that can
/// still be built in the category.
/// </summary>
public class CategorySelection : UIButton
{
	public BuildBuildingWindow ParentPanel;
	public eBuildingShopCategory category;
	public bool Unlocked;
	public int LevelReq;

	private GameObject highlightBG;
	private GameObject indicator;
	private UILabel indicatorLabel;
	private UILabel label;
	private bool selected;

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

	/// <summary>
	/// Counts of zero or less hide the indicator.
	/// </summary>
	public void SetBuildsAvailable(int counter)
	{
		FindChildren();
		if (indicator == null)
		{
			return;
		}
		NGUITools.SetActive(indicator, counter > 0);
		if (counter > 0 && indicatorLabel != null)
		{
			indicatorLabel.text = counter.ToString();
		}
	}

	private void FindChildren()
	{
		if (highlightBG == null)
		{
			Transform bg = transform.FindChild("SelectedBG");
			highlightBG = (bg != null) ? bg.gameObject : null;
		}
		if (label == null)
		{
			Transform trs = transform.FindChild("Label");
			label = (trs != null) ? trs.GetComponent<UILabel>() : null;
		}
		if (indicator == null)
		{
			Transform ind = transform.FindChild("Indicator");
			indicator = (ind != null) ? ind.gameObject : null;
			indicatorLabel = (ind != null) ? ind.GetComponentInChildren<UILabel>() : null;
		}
	}

	private void UpdateState()
	{
		FindChildren();
		if (highlightBG)
		{
			NGUITools.SetActive(highlightBG, selected);
		}
		if (label)
		{
			label.color = selected ? new Color(1, 0.88627453f, 0.24313726f) : Color.white;
		}
		base.UpdateColor(true);
	}

	private void Start()
	{
		if (!mInitDone)
		{
			OnInit();
		}
		UpdateState();
	}

	protected override void OnClick()
	{
		if (!Unlocked)
		{
			if (GUIManager.Instance != null)
			{
				GUIManager.Instance.ShowImportantMessage(Language.Get("MANSION_LEVEL_NOT_MET_CATEGORY", "Sheet1").Replace("{X}", LevelReq.ToString()));
			}
			return;
		}
		if (ParentPanel)
		{
			ParentPanel.SelectCategory(category);
		}
	}
}
