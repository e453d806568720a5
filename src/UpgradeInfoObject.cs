/*
 * Holds the currency icon and price label of one upgrade entry, and gives access to its
 * GameObject.
 */
using UnityEngine;

public class UpgradeInfoObject : MonoBehaviour {
	private GameObject cachedGameObject;

	public UISprite CurrencyIcon;
	public UILabel PriceLabel;

	public GameObject CachedGameObject
	{
		get
		{
			if(cachedGameObject == null)
				cachedGameObject = base.gameObject;
			return base.gameObject;
		}
	}
}
