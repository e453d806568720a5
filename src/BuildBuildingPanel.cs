/*
 * Fills one entry of the build menu for buildingBase's type. Init finds named child objects,
 * caches their labels and sprites, sets the name, icon and build button, and ends with Refresh. A
 * missing child leaves its field null, and Refresh skips it. Refresh can be called again to update
 * the description, the built/max count, the requirement text, the construction time and the
 * enabled or disabled look from BuildingManager.
 */
using UnityEngine;

public class BuildBuildingPanel : MonoBehaviour
{
	public BuildingBaseData buildingBase;

	private UILabel _nameLabel;

	private UISprite _icon;

	private UILabel _priceLabel;

	private UILabel _amountLabel;

	private UILabel _constructionTimeLabel;

	private UISprite _backgroundLeft;

	private UISprite _backgroundRight;

	private GameObject _buildButton;

	private GameObject _infoBig;

	private UILabel _descriptionLabel;

	private UILabel _requirementLabel;
	/// <summary>
	/// buildingBase must be set before Init, since the name, icon and button type all come from it.
	/// </summary>
	public void Init()
	{
		Transform child = base.transform.FindChild("Name");
		if (child != null && child.gameObject != null)
		{
			_nameLabel = child.gameObject.GetComponent<UILabel>();
			_nameLabel.text = GetName().ToUpperInvariant();
		}
		child = base.transform.FindChild("Icon");
		if (child != null && child.gameObject != null)
		{
			_icon = child.gameObject.GetComponent<UISprite>();
			_icon.spriteName = GetSprite(buildingBase.BuildingType);
		}
		child = base.transform.FindChild("InfoBig");
		if (child != null && child.gameObject != null)
		{
			_infoBig = child.gameObject;
			_descriptionLabel = _infoBig.GetComponentInChildren<UILabel>();
		}
		child = base.transform.FindChild("Build_Button");
		if (child != null && child.gameObject != null)
		{
			_buildButton = child.gameObject;
			BuildBuildingButton component = _buildButton.GetComponent<BuildBuildingButton>();
			if ((bool)component)
			{
				component.buildingType = buildingBase.BuildingType;
				// CheckEnabled runs right after the type is assigned, so the button's state
				// matches this entry.
				component.CheckEnabled();
			}
			UILabel componentInChildren = _buildButton.GetComponentInChildren<UILabel>();
			if ((bool)componentInChildren)
			{
				componentInChildren.text = Language.Get("BUILD_BUTTON", "Buildings");
			}
		}
		child = base.transform.FindChild("InfoPrice");
		if (child != null && child.gameObject != null)
		{
			_priceLabel = child.gameObject.GetComponentInChildren<UILabel>();
		}
		child = base.transform.FindChild("InfoAmount");
		if (child != null && child.gameObject != null)
		{
			_amountLabel = child.gameObject.GetComponentInChildren<UILabel>();
		}
		child = base.transform.FindChild("Construction Time");
		if (child != null && child.gameObject != null)
		{
			_constructionTimeLabel = child.gameObject.GetComponent<UILabel>();
		}
		child = base.transform.FindChild("StupidRequirementLabel");
		// Unlike the other lookups, a missing StupidRequirementLabel child explicitly sets the
		// field to null.
		_requirementLabel = ((!(child != null)) ? null : child.GetComponent<UILabel>());
		child = base.transform.FindChild("BG");
		if ((bool)child && (bool)child.transform)
		{
			Transform bgChild = child.FindChild("BG_left");
			if (bgChild != null && bgChild.gameObject != null)
			{
				_backgroundLeft = bgChild.GetComponent<UISprite>();
			}
			bgChild = child.FindChild("BG_right");
			if (bgChild != null && bgChild.gameObject != null)
			{
				_backgroundRight = bgChild.GetComponent<UISprite>();
			}
		}
		Refresh();
	}

	/// <summary>
	/// Lower-cases the enum name and adds "_icon", so WALL gives "wall_icon".
	/// </summary>
	public string GetSprite(eBuildingType type)
	{
		string text = type.ToString().ToLower();
		return text + "_icon";
	}

	public string GetName()
	{
		string result = Language.Get(buildingBase.BuildingType.ToString(), "Buildings");
		return result;
	}

	public void Refresh()
	{
		if ((bool)_descriptionLabel)
		{
			// The description key is the enum name plus "_DESC" in the Buildings table.
			_descriptionLabel.text = Language.Get(buildingBase.BuildingType + "_DESC", "Buildings");
		}
		if ((bool)_amountLabel)
		{
			int amountOfBuilding = BuildingManager.Instance.GetAmountOfBuilding(buildingBase.BuildingType, -1);
			int maxAmountOfBuilding = BuildingManager.Instance.GetMaxAmountOfBuilding(buildingBase.BuildingType);
			// Shown as built over allowed, so 3 built of 5 gives "3/5".
			_amountLabel.text = amountOfBuilding + "/" + maxAmountOfBuilding;
		}
		if ((bool)_requirementLabel)
		{
			bool canBuild = BuildingManager.Instance.CanBuild(buildingBase.BuildingType, 0);
			string disabledReason = BuildingManager.Instance.GetDisabledReason(buildingBase.BuildingType);
			// The requirement label is hidden when the building can be built or there is no reason
			// text, and shows the reason only when both fail.
			if (canBuild || (disabledReason == string.Empty))
			{
				NGUITools.SetActive(_requirementLabel.gameObject, state: false);
			}
			else
			{
				NGUITools.SetActive(_requirementLabel.gameObject, state: true);
				_requirementLabel.text = disabledReason;
			}
		}
		if ((bool)_constructionTimeLabel)
		{
			BuildingLevel buildingLevelDataFor = BuildingManager.Instance.GetBuildingLevelDataFor(buildingBase.BuildingType, 1);
			if (buildingLevelDataFor != null)
			{
				// buildingtime is divided by 60 as seconds: 45 gives 0.75 minutes, under 1, so the
				// label shows 45 seconds; 90 gives 1.5 and shows 1.5 minutes unrounded.
				float minutes = (int)buildingLevelDataFor.buildingtime / 60f;
				if (minutes < 1f)
				{
					_constructionTimeLabel.text = Language.Get("CONSTRUCTION_TIME", "Buildings") + ": " + (int)(minutes * 60f) + " " + Language.Get("DURATION_SECOND", "Buildings");
				}
				else
				{
					_constructionTimeLabel.text = Language.Get("CONSTRUCTION_TIME", "Buildings") + ": " + minutes + " " + Language.Get("DURATION_MINUTE", "Buildings");
				}
			}
		}
		bool flag2 = BuildingManager.Instance.CanAfford(buildingBase.BuildingType, 1);
		// The entry looks enabled only when CanBuild and CanAfford both pass and, unless it is a
		// carpenter itself, at least one carpenter is free.
		bool flag3 = BuildingManager.Instance.CanBuild(buildingBase.BuildingType, 0) && flag2;
		if (buildingBase.BuildingType != eBuildingType.CARPENTER && BuildingManager.Instance.GetAvailableCarpenters() <= 0)
		{
			flag3 = false;
		}
		// Both background halves and the icon switch together between the enabled and disabled
		// looks, based on flag3.
		if ((bool)_backgroundLeft)
		{
			_backgroundLeft.spriteName = ((!flag3) ? "bluebg_disabled_leftpart" : "bluebg_leftpart");
		}
		if ((bool)_backgroundRight)
		{
			_backgroundRight.spriteName = ((!flag3) ? "bluebg_disabled_rightpart" : "bluebg_rightpart");
		}
		if ((bool)_icon)
		{
			_icon.color = ((!flag3) ? Color.gray : Color.white);
		}
	}
}
