/*
 * Sets the header label to BuffManager's category icon text when both exist.
 */
using UnityEngine;

public class BuffShopItemHeader : MonoBehaviour
{
	public UILabel _header;

	internal void SetCategory(BuffCategory category)
	{
		if ((bool)_header && (bool)BuffManager.Instance)
		{
			_header.text = BuffManager.Instance.GetCategoryIcon(category);
		}
	}
}
