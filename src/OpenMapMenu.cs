/*
 * Click handler for a map icon. It opens the map radial menu, attaches the menu to this icon and
 * fills it according to the mode set through ChooseMapMenuMode. Awake disables the parent's
 * Animator so the icon stays still until a click plays ActivationAnimation. Camp mode passes the
 * colony data. Enemy and Friend modes need target to be a valid player id and call different init
 * methods.
 */
using System;
using UnityEngine;
using Random = System.Random;

public class OpenMapMenu : MonoBehaviour {
	public eColonyDifficulty sceneDifficulty;
    public string targetName;
	public MapVillageSpawn m_MVS;

    public string colonyID = String.Empty;
    public int colonySceneID = -1;
    public string colonySceneString = String.Empty;

    public string target = String.Empty;
    public string playerName = String.Empty;
    public string ActivationAnimation = String.Empty;
    public string FacebookId = String.Empty;
	/// <summary>
	/// Holds default(MapRadialMenuMode) until ChooseMapMenuMode sets it.
	/// </summary>
	private MapRadialMenuMode menuMode;

    void Awake()
    {
        var parentAnimator = transform != null ? transform.parent.GetComponent<Animator>() : null;

        if (parentAnimator)
        {
            parentAnimator.enabled = false;
        }
    }

    void OnClick()
    {
        // Multi-touch input is ignored, so pinch gestures do not open menus.
        if(UnityEngine.Input.touchCount > 1)
            return;

		var window = GUIManager.Instance.ShowMapMenu(true);

		if(!window) return;

        AudioManager.sharedInstance.PlaySound("map_icon_select", true);

        var parentAnimator = transform != null ? transform.parent.GetComponent<Animator>() : null;
        if (parentAnimator)
        {
            if (ActivationAnimation != String.Empty)
            {
                parentAnimator.enabled = true;
                parentAnimator.Play(ActivationAnimation);
            }
        }

		PirateEventCreator.FirstTimeExperience(33);

		// Parents the menu under this icon at its local origin, so the menu appears on the icon.
		window.transform.parent = this.transform;
		window.transform.localPosition = Vector3.zero;

		var quickView = window.GetComponent<MapRadialMenu>();
		if(quickView)
		{
			switch (menuMode) {
				
				case MapRadialMenuMode.EvilPirateCamp:
                    quickView.MapRadialInit(sceneDifficulty, colonyID, colonySceneID, colonySceneString, targetName, m_MVS);
					break;
				
				case MapRadialMenuMode.Enemy:
					// An invalid id is logged and the method returns, leaving the shown menu
					// uninitialised.
					if(!NetworkManager.IsAValidPlayerId(target)) {
						Debug.LogError(name + ": Target '" + target + "' is not valid object id!");
	                    return;
					}
					quickView.FriendRadialInit(target, playerName, FacebookId);
					break;
				
				case MapRadialMenuMode.Friend:
					if(!NetworkManager.IsAValidPlayerId(target)) {
						Debug.LogError(name + ": Target '" + target + "' is not valid object id!");
	                    return;
					}
					quickView.FriendRadialInit_FB(target, playerName, FacebookId);
					break;
				}
			}
		}

	internal void ChooseMapMenuMode(MapRadialMenuMode modeToSet)
	{
		menuMode = modeToSet;
	}    
}
