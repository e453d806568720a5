/*
 * Fills the UIGrid found at "Background/Grid" with one row per UpgradeNoticeItem. Each row is a
 * prefab loaded from Resources; it gets its sprite and text, and then the grid is told to
 * reposition. When the notice is destroyed, unused assets are unloaded.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradeNotice : MonoBehaviour {
	private UIGrid grid = null;

	private void Awake()
	{
		Transform gridObj = transform.FindChild ("Background/Grid");
		grid = (gridObj != null) ? gridObj.GetComponent<UIGrid> () : null;
	}

	private void OnDestroy()
	{
		Resources.UnloadUnusedAssets ();
	}

	public void Init(List<UpgradeNoticeItem> items)
	{
		foreach(UpgradeNoticeItem item in items)
		{
			GameObject newItem = (GameObject)GameObject.Instantiate(Resources.Load ("GUI/Buttons/UpgradeNoticeItem"));
			// A null instance skips this item.
			if(newItem == null) continue;
			
			// Needs the grid found in Awake; unlike the reposition step at the end, this line has
			// no null check.
			newItem.transform.parent = grid.transform;
			newItem.transform.localPosition = Vector3.zero;
			newItem.transform.localScale = Vector3.one;
			UISprite newItemSprite = newItem.GetComponent<UISprite>();
			if(newItemSprite != null)
			{
				// The sprite is hidden only when the atlas is null and the name equals
				// string.Empty; a null name with a null atlas still takes the first branch.
				if(item.imageAtlas != null || item.imageSprite != string.Empty)
				{
					newItemSprite.spriteName = item.imageSprite;
					newItemSprite.atlas = item.imageAtlas;
				}
				else
				{
					newItemSprite.enabled = false;
				}
			}

			var levelUpText = newItem.transform.FindChild("UpgradeLabel");
			UILabel upgradeLabel = levelUpText != null ? levelUpText.GetComponent<UILabel> () : null;

			var textTransform = newItem.transform.FindChild ("Label");
			UILabel label = textTransform != null ? textTransform.GetComponent<UILabel>() : null;
			if( label != null && label.gameObject != null )
			{
				// isLevelUp picks which of the two labels is active; both labels get the same
				// text.
				NGUITools.SetActive( label.gameObject, !item.isLevelUp);
				label.text = item.text;
			}

			if(upgradeLabel != null && upgradeLabel.gameObject != null)
			{
				NGUITools.SetActive(upgradeLabel.gameObject, item.isLevelUp);
				upgradeLabel.text = item.text;
			}
		}

		if (grid != null) 
		{
			grid.repositionNow = true;
		}
	}
}
