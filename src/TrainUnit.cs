using UnityEngine;

/// <summary>
/// A unit button of the barracks radial menu: the unit it stands for and the widgets RadialMenu
/// fills in for it.
/// </summary>
public class TrainUnit : MonoBehaviour
{
	public UnitTypes type;

	public UISprite unitImage;

	public UILabel priceLabel;

	public UISprite currencyIcon;
}
