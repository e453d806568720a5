/*
 * Gift sign ignores presses and opens its panel on release unless being moved.
 */
using UnityEngine;

public class BuildingGiftSign : Building
{
		[HideInInspector]
		public Item					m_Item;

		public override void OnPress ()
		{
		}

		public override void OnRelease ()
		{
				if ( !BuildingManager.Instance.IsBuildingBeingMoved (this) )
    	        	OpenBuildingPanel ( -1 );
		}
	
}
