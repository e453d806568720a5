/*
 * Starts placing a building of buildingType when this UI button is clicked. BuildRoutine checks in
 * order that no building is being moved, that CanBuild agrees, that the player has enough pearls
 * and that a carpenter is free. It then asks BuildingManager for the building at the ground point
 * under the screen center. The building is moved to a free spot, given its hitpoints and put into
 * move mode with a construction effect. pendingClick blocks further clicks until the routine ends,
 * and each exit path clears it.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class BuildSpecialButton : MonoBehaviour
{
	public eBuildingType buildingType;
	public GameObject ClickParticleResource;
	internal PearlShopItem shopItem;
	bool pendingClick = false;

	/// <summary>
	/// Copies buildingType into a TutorialElement on the same object, if there is one.
	/// </summary>
	public void Start()
	{
		if (gameObject != null)
		{
			TutorialElement element = gameObject.GetComponent<TutorialElement>();
			if (element != null)
			{
				element.descriptor.buildingType = buildingType;
			}
		}
	}
	
	/// <summary>
	/// Ignored while pendingClick is set, so each button runs at most one BuildRoutine at a time.
	/// </summary>
	private void OnClick()
	{
		if (pendingClick)
			return;

		StartCoroutine(BuildRoutine());
	}

	private IEnumerator BuildRoutine()
	{
		pendingClick = true;

		if (BuildingManager.Instance.IsBuildingBeingMoved())
		{
			pendingClick = false;
			yield break;
		}

		// Handle the building
		string errorMessage = string.Empty;
		// CanBuild is called with level 0, and any reason for refusal comes back in errorMessage,
		// which is checked further down.
		bool isBuildable = BuildingManager.Instance.CanBuild(buildingType, 0, ref errorMessage, true);
		PriceData pdBuild = BuildingManager.Instance.GetPriceForLevel(buildingType, 1, true); // price for building level 1
		// Each cost stays 0 when there is no price data or that currency is missing from it.
		int buildingGoldCost = 0;
		int buildingRumCost = 0;
		int buildingSkullCost = 0;
		int buildingPearlCost = 0;
		if (pdBuild != null)
		{
			pdBuild.TryGetPrice(InGameCurrency.RUM, out buildingRumCost);
			pdBuild.TryGetPrice(InGameCurrency.GOLD, out buildingGoldCost);
			pdBuild.TryGetPrice(InGameCurrency.SKULLS, out buildingSkullCost);
			pdBuild.TryGetPrice(InGameCurrency.PEARLS, out buildingPearlCost);
		}		
		int userPearls = GameManager.Instance.GetPearls();

		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PEARL_SHOP)
		{
			userPearls = GameManager.Instance.GetPearls();
		}

		// Pearls are checked only when the building can otherwise be built. {X} becomes the
		// shortfall: a cost of 50 with 30 pearls shows 20. Without a shopItem, the event text is
		// shown in place of the store text.
		if(isBuildable && (buildingPearlCost > userPearls))
		{
			// Missing pearls, show error
			if(shopItem != null)
		    {
    			string title = Language.Get("NOT_ENOUGH_PEARLS_TITLE", "Store");
    			string desc = Language.Get("NOT_ENOUGH_PEARLS_MESSAGE", "Store").Replace("{X}", (string.Empty + (buildingPearlCost-userPearls)));
    			string button1 = Language.Get("PURCHASE_BUTTON", "Store");
    			GUIManager.Instance.ShowOkDialog(title, desc, button1, null, null);
		    }
            else
            {
                string title = Language.Get("EASTER_NOT_ENOUGH_EGGS_TITLE", "Events");
                string desc = Language.Get("EASTER_NOT_ENOUGH_EGGS_MESSAGE", "Events").Replace("{X}", (string.Empty + (buildingPearlCost - userPearls)));
                string button1 = Language.Get("PURCHASE_BUTTON", "Store");
                GUIManager.Instance.ShowOkDialog(title, desc, button1, null, null);
            }
			pendingClick = false;
			yield break;
		}
		else if(isBuildable)
		{
			// Check if a carpenter is available
			isBuildable = BuildingManager.Instance.IsCarpenterAvailable(buildingType);

			if (!isBuildable)
			{
				// If not, show error message and waiting spiral
				GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
				GUIManager.Instance.ShowNotEnoughCarpentersDialog();
				// Waits one frame at a time until the dialog closes, then checks carpenters again.
				// If none is free, isBuildable stays false and the routine exits below.
				while (GUIManager.Instance.NotEnoughCarpentersDialogOpen)
				{
					yield return null;
				}

				isBuildable = BuildingManager.Instance.IsCarpenterAvailable(buildingType);
			}
		}

		// Any refusal text from CanBuild is shown and ends the routine before a building is
		// created.
		if(errorMessage.Length > 0)
		{
			float y = 0;	
			Vector2 lastTouchPosition = UICamera.lastEventPosition;
			
			float screenHeight = Screen.height;
			float pixelToScreen = 1536f / screenHeight;

			if(lastTouchPosition.y < screenHeight * 0.5f)
				y = -(screenHeight * 0.5f - lastTouchPosition.y);
			else if(lastTouchPosition.y > screenHeight * 0.5f)
				y = lastTouchPosition.y - screenHeight * 0.5f;

			y *= pixelToScreen;

			GUIManager.Instance.ShowImportantMessage(errorMessage);

			pendingClick = false;
			yield break;
		}
		if(!isBuildable)
		{
			pendingClick = false;
			yield break;
		}

		// Handle VFX
		if(ClickParticleResource)
		{
			// Instantiate particle
			Vector2 pos = GUIManager.Instance.CalcLastTouchPosition();
			// The click effect is placed under the UI root at the last touch position and removed
			// after two seconds.
			const float destroyDelay = 2.0f;
			GameObject particleObject = Instantiate(ClickParticleResource, Vector3.zero, Quaternion.identity) as GameObject;
			particleObject.transform.parent = GUIManager.Instance.uiRoot.transform;
			particleObject.transform.localScale = Vector3.one;
			particleObject.transform.localPosition = pos;
			Destroy(particleObject, destroyDelay);
		}

		// Check if the camera is available
		if(Camera.main != null)
		{
			// Start Building System
			GUIManager.Instance.HideCurrentInGamePanel();
			// Placement starts from the ground point under the screen center. RequestBuilding
			// takes position, rotation and scale by ref.
			Vector3 position = ToolKit.TraceGroundCenterOfScreen();
			Quaternion rotation = default(Quaternion);
			Vector3 scale = Vector3.one;

			// Start building
			GameObject buildingObject = BuildingManager.Instance.RequestBuilding
							(buildingType, ref position, ref rotation, ref scale);

			if(buildingObject)
			{
				Building newBuilding = buildingObject.GetComponent<Building>();
				Collider buildingCollider = buildingObject.GetComponent<Collider>();

				if(newBuilding != null)
				{
					if(buildingCollider != null && BlockerManager.Instance != null)
					{
						// Extents are half-sizes, so doubling them gives the full footprint: an x
						// extent of 3 gives 6. The collider center is made relative to the
						// building and shifted by centerAnchor when one is set.
						float height = buildingCollider.bounds.extents.x * 2;
						float width = buildingCollider.bounds.extents.z *2;
						Vector3 center = buildingCollider.bounds.center - buildingObject.transform.position;
						// Check if we need to apply offset from center anchor
						if(newBuilding.centerAnchor)
						    center -= newBuilding.centerAnchor.localPosition;

						// Moves position to a free spot for that footprint, then drops it onto the
						// ground.
						BlockerManager.Instance.GetFreePositionFor(ref position, height, width, center, position, newBuilding);

						ToolKit.DropToGround(ref position, 100f, 0.025f);
					}

					int maxHealth = BuildingManager.Instance.GetBuildingHitPointsMax(buildingType, 1);
					// A new building starts with the full hitpoints of level 1.
					newBuilding.maxHitpoints = (newBuilding.Hitpoints = maxHealth);

					// Placement goes on only when a land is selected (ID 0 or more); otherwise the
					// new building is destroyed.
					if (GameManager.Instance.GetSelectedLandID() >= 0)
                    { 
                            newBuilding.gameObject.transform.Rotate(new Vector3(0, newBuilding.rotationOffset, 0));
					        
				        // Puts the building into move mode, then saves its world position and
				        // rotation into Data.
				        BuildingManager.Instance.MoveBuilding(newBuilding);

				        newBuilding.MoveTo(position);
				        newBuilding.Data.Position = newBuilding.gameObject.transform.position;
				        newBuilding.Data.Rotation = newBuilding.gameObject.transform.rotation;
				        newBuilding.UpdateData();

				        // The god-ray effect is attached at the building's origin and kept as its
				        // ConstructionHighlight.
				        Object prefab = ResourceManager.Load("Particles/GodRays_BuildingConstruction");
						if (prefab)
						{
							GameObject fxObject = Instantiate(prefab) as GameObject;
							fxObject.transform.parent = newBuilding.transform;
							fxObject.transform.localPosition = Vector3.zero;
							newBuilding.ConstructionHighlight = fxObject;
						}

					    if (RtsCamera.instance)
		                        RtsCamera.instance.JumpTo(position);
					}
					else
					{
						BuildingManager.Instance.DestroyBuilding(newBuilding);
					}
				}
				else
				{
					// An object without a Building component is discarded.
					Destroy(buildingObject);
				}

				if(shopItem != null && buildingObject != null)
				{
					shopItem.BuildItemClicked();
				}
			}
		}
		pendingClick = false;
	}
}
