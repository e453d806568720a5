/*
 * Backs a build button for one building type. CheckEnabled enables the UIButton from
 * BuildingManager's build and afford checks, and a click starts BuildRoutine unless one is already
 * running. BuildRoutine checks that the build is allowed and waits on TryPayForBuild. It then
 * makes sure a carpenter is free, waiting on the not-enough-carpenters dialog if not. Finally it
 * requests the building at the ground point under the screen centre, moves it to a free spot and
 * marks it as a construction. Each exit path of the routine clears _isBuilding, so the button can
 * be used again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BuildBuildingButton : MonoBehaviour
{
	public eBuildingType buildingType;

	private bool _isBuilding;
	public void Start()
	{
		// Copies this button's building type into an attached tutorial element's descriptor.
		if (gameObject != null)
		{
			TutorialElement component = gameObject.GetComponent<TutorialElement>();
			if (component != null)
			{
				component.descriptor.buildingType = buildingType;
			}
		}
	}

	/// <summary>
	/// The button is enabled only when a manager exists, CanBuild passes and CanAfford is true.
	/// </summary>
	public void CheckEnabled()
	{
		UIButton component = gameObject.GetComponent<UIButton>();
		if (component != null)
		{
			if (BuildingManager.Instance == null)
			{
				component.enabled = false;
				component.UpdateColor(true);
			}
			else if (BuildingManager.Instance.CanBuild(buildingType, 0))
			{
				if (BuildingManager.Instance.CanAfford(buildingType, 1))
				{
					component.enabled = true;
					component.UpdateColor(true);
				}
				else
				{
					component.enabled = false;
					component.UpdateColor(true);
				}
			}
			else
			{
				component.enabled = false;
				component.UpdateColor(true);
			}
		}
	}

	private void OnClick()
	{
		// Ignores clicks while an earlier BuildRoutine is still running.
		if (!_isBuilding)
		{
			StartCoroutine(BuildRoutine());
		}
	}

	private System.Collections.IEnumerator BuildRoutine()
	{
		_isBuilding = true;
		if (BuildingManager.Instance == null || BuildingManager.Instance.IsBuildingBeingMoved())
		{
			_isBuilding = false;
			yield break;
		}
		string reason = string.Empty;
		bool canBuild = true;
		if (canBuild)
		{
			canBuild = BuildingManager.Instance.CanBuild(buildingType, 0, ref reason, true);
		}
		if (!canBuild)
		{
			_isBuilding = false;
			yield break;
		}
		// Waits for TryPayForBuild to finish before CanAfford is read, since the checks below depend on its
		// outcome.
		yield return StartCoroutine(BuildingManager.Instance.TryPayForBuild(buildingType, 1));
		if (canBuild && BuildingManager.Instance.CanAfford(buildingType, 1))
		{
			canBuild = BuildingManager.Instance.IsCarpenterAvailable(buildingType);
			if (!canBuild)
			{
				if ((bool)GUIManager.Instance)
				{
					GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
					GUIManager.Instance.ShowNotEnoughCarpentersDialog();
					// Polls every frame until the dialog closes, then checks carpenter
					// availability again before going on.
					while (GUIManager.Instance.NotEnoughCarpentersDialogOpen)
					{
						yield return null;
					}
				}
				canBuild = BuildingManager.Instance.IsCarpenterAvailable(buildingType);
			}
		}
		if (!canBuild)
		{
			_isBuilding = false;
		}
		else if (!BuildingManager.Instance.CanAfford(buildingType, 1))
		{
			_isBuilding = false;
		}
		else
		{
			if (Camera.main != null)
			{
				GUIManager.Instance.HideCurrentInGamePanel();
				Vector3 position = ToolKit.TraceGroundCenterOfScreen();
				Quaternion rotation = Quaternion.identity;
				Vector3 scale = Vector3.one;
				// The field itself is reassigned, so later clicks on this button also request
				// WALL_CORNER.
				if (buildingType == eBuildingType.WALL)
				{
					buildingType = eBuildingType.WALL_CORNER;
				}
				GameObject buildingObject = BuildingManager.Instance.RequestBuilding(buildingType, ref position, ref rotation, ref scale);
				if ((bool)buildingObject)
				{
					Building component = buildingObject.GetComponent<Building>();
					if (component != null)
					{
						Collider cachedCollider = component.cachedCollider;
						if (cachedCollider != null && BlockerManager.Instance != null)
						{
							// The footprint is the collider's full width and depth (extents
							// doubled), and the offset runs from the building's pivot to the
							// collider centre, less any centerAnchor offset; GetFreePositionFor
							// updates position by ref.
							float size_x = cachedCollider.bounds.extents.x * 2f;
							float size_z = cachedCollider.bounds.extents.z * 2f;
							Vector3 relative_position = cachedCollider.bounds.center - component.cachedTransform.position;
							if ((bool)component.centerAnchor)
							{
								relative_position -= component.centerAnchor.localPosition;
							}
							BlockerManager.Instance.GetFreePositionFor(ref position, size_x, size_z, relative_position, position, component);
						}
						ToolKit.DropToGround(ref position, 100f, 0.025f);
						int buildingHitPointsMax = BuildingManager.Instance.GetBuildingHitPointsMax(buildingType, 1);
						// A new building starts at full health: max and current hitpoints both get
						// the level-1 maximum.
						int hitpoints = (component.maxHitpoints = buildingHitPointsMax);
						component.Hitpoints = hitpoints;
						// Placement goes ahead only when the local gold amount is zero or more;
						// otherwise the requested building is destroyed again.
						if (GameManager.Instance.LocalPlayerGoldAmount() >= 0)
						{
							component.gameObject.transform.Rotate(new Vector3(0f, component.rotationOffset, 0f));
							// Puts the building into move mode and moves it to the chosen spot,
							// then copies its resulting transform into Data before UpdateData.
							BuildingManager.Instance.MoveBuilding(component);
							component.MoveTo(position, false, true, true);
							component.Data.Position = component.cachedTransform.position;
							component.Data.Rotation = component.cachedTransform.rotation;
							component.UpdateData(false, false);
							// A construction effect is parented at the building's origin and kept
							// as its ConstructionHighlight.
							Object original = ResourceManager.Load("Particles/GodRays_BuildingConstruction", null);
							if ((bool)original)
							{
								GameObject highlight = Object.Instantiate(original) as GameObject;
								highlight.transform.parent = component.transform;
								highlight.transform.localPosition = Vector3.zero;
								component.ConstructionHighlight = highlight;
							}
							if ((bool)RtsCamera.instance)
							{
								RtsCamera.instance.JumpTo(position, false);
							}
						}
						else
						{
							BuildingManager.Instance.DestroyBuilding(component);
						}
					}
					else
					{
						Object.Destroy(buildingObject);
					}
				}
			}
			_isBuilding = false;
		}
	}
}
