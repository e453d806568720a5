/*
 * Two-step remove button in the building radial menu. The first click enters a confirmation state,
 * pauses the knight through the parent RadialMenu and plays a squash-and-swap animation that
 * changes the sprite to the confirm graphic. The second click refunds half of the building's level
 * price, destroys the selected building and closes the menu.
 */
using System.Collections;
using UnityEngine;

public class RemoveBuildingButton : MonoBehaviour
{
	public GameObject DestroyButtonImage;

	private bool showingDestroyConfirm;

	private Vector3 originalImageScale = Vector3.zero;

	private void OnClick()
	{
		if (showingDestroyConfirm)
		{
			ClickDestroyConfirmButton();
			return;
		}
		RadialMenu component = base.transform.parent.GetComponent<RadialMenu>();
		showingDestroyConfirm = true;
		if ((bool)DestroyButtonImage)
		{
			originalImageScale = DestroyButtonImage.transform.localScale;
			StartCoroutine(SlideOutAnim());
		}
		component = base.transform.parent.GetComponent<RadialMenu>();
		if ((bool)component)
		{
			component.KnightPause(true);
		}
	}

	private void ClickDestroyConfirmButton()
	{
		if (!base.transform.parent)
		{
			return;
		}
		RadialMenu component = base.transform.parent.GetComponent<RadialMenu>();
		if ((bool)component && (bool)component.SelectedBuilding)
		{
			component.KnightPause(false);
			if (BuildingManager.Instance != null)
			{
				PriceData priceForLevel = BuildingManager.Instance.GetPriceForLevel(component.SelectedBuilding.buildingType, component.SelectedBuilding.Level, false);
				if (priceForLevel != null)
				{
					// A factor of 0.5 refunds half the price of the building's current level.
					priceForLevel.Refund(0.5f, false);
				}
				BuildingManager.Instance.DestroyBuilding(component.SelectedBuilding);
			}
		}
		component.Close();
	}

	private IEnumerator SlideOutAnim()
	{
		// Squashes the image to a narrow width over 0.1 seconds, swaps the sprite while it is
		// thin, then scales it back to the stored original scale.
		TweenScale.Begin(DestroyButtonImage, 0.1f, new Vector3(0.1f, originalImageScale.x, 1f));
		yield return new WaitForSeconds(0.1f);
		UISprite sprite = DestroyButtonImage.GetComponent<UISprite>();
		if ((bool)sprite)
		{
			sprite.spriteName = "radial_confirm_btn";
		}
		TweenScale.Begin(DestroyButtonImage, 0.1f, originalImageScale);
	}
}
