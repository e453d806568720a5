using UnityEngine;

/// <summary>
/// A category tab of the top lists (global, national, tribes). A click loads that list; the
/// selected tab shows its highlight.
/// </summary>
public class TopListSelection : MonoBehaviour
{
	public TopLists.TopListType type;
	public TopLists parentPanel;
	public GameObject highlight;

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
			if (highlight)
			{
				NGUITools.SetActive(highlight, value);
			}
		}
	}

	private void OnClick()
	{
		if (!parentPanel)
		{
			parentPanel = NGUITools.FindInParents<TopLists>(gameObject);
		}
		if (parentPanel && !selected)
		{
			parentPanel.LoadData(type);
		}
	}
}
