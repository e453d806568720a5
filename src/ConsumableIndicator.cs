/*
 * Map icon for a colony or player. Init copies the colony data and spawn point into fields, and
 * Init or SetRadialMenu chooses the menu mode. A tap opens the shared map radial menu, parents it
 * to this icon and initialises it for that mode.
 */
using UnityEngine;
using System;

public class ConsumableIndicator : MonoBehaviour
{
	#region Data
	public UISprite icon;

	public string colonyID = string.Empty;
	public int    colonySceneID = -1;
	public string colonySceneString = string.Empty;
	public string target = string.Empty;
	public string playerName = string.Empty;
	public string ActivationAnimation = string.Empty;
	public string FacebookId = string.Empty;
	public eColonyDifficulty sceneDifficulty;

	/// <summary>
	/// Init sets this only for evil pirate camps. Other icons need SetRadialMenu, or they keep the
	/// enum's default.
	/// </summary>
	MapRadialMenuMode type;
	public string targetName;

	public MapVillageSpawn MVS;
	#endregion Data
	#region Action

	//**************MAP HUB******************
	public void Init(ColonyData data, MapVillageSpawn spawn, eColonyDifficulty diff)
	{
		sceneDifficulty = diff;
		colonyID = data.ColonyId;
		colonySceneID = data.SceneId;
		MVS = spawn;
		if (MVS.type == LevelType.EVIL_PIRATE_CAMP)
		{
			colonySceneString = "Load ID";
			SetRadialMenu(MapRadialMenuMode.EvilPirateCamp);
		}

		// A spawn named Default shows the raw colony ID. Any other name is looked up as localized
		// text.
		if (MVS.name == "Default")
		{
			targetName = data.ColonyId;
		}
		else
		{
			targetName = Language.Get(MVS.name, "Text");
		}
	}
	void OnClick()
	{
		// Ignores taps made while more than one finger is down, such as during a pinch.
		if (Input.touchCount > 1)
		{
			return;
		}

		UIPanel panel = GUIManager.Instance.ShowMapMenu(true);
		if (!panel)
		{
			return;
		}

		AudioManager.sharedInstance.PlaySound("map_icon_select", true);

		var animator = transform != null ? transform.parent.GetComponent<Animator>() : null;
		if (animator)
		{
			if (!string.Equals(ActivationAnimation, String.Empty))
			{
				animator.enabled = true;
				animator.Play(ActivationAnimation);
			}
		}

		// Reparenting at zero local position places the menu over this icon.
		panel.transform.parent = transform;
		panel.transform.localPosition = Vector3.zero;
		var radialMenu = panel.GetComponent<MapRadialMenu>();
		if (radialMenu)
		{
			switch (type)
			{
				case MapRadialMenuMode.EvilPirateCamp: radialMenu.MapRadialInit(sceneDifficulty, colonyID, colonySceneID, colonySceneString, targetName, MVS); break;

				// Both player modes log and stop on a target that is not a valid player id. They
				// differ only in which radial initializer receives the name and the social id.
				case MapRadialMenuMode.Enemy:
					if (!NetworkManager.IsAValidPlayerId(target))
					{
						Debug.LogError(name + ": Target '" + target + "' is not valid object id!");
						return;
					}

					radialMenu.FriendRadialInit(target, playerName, FacebookId);
					break;

				case MapRadialMenuMode.Friend:
					if (!NetworkManager.IsAValidPlayerId(target))
					{
						Debug.LogError(name + ": Target '" + target + "' is not valid object id!");
						return;
					}

					radialMenu.FriendRadialInit_FB(target, playerName, FacebookId);
					break;
			}
		}
	}
	internal void SetRadialMenu(MapRadialMenuMode type)
	{
		this.type = type;
	}

	#endregion Action
}
