/*
 * A click opens either the gang profile or the player profile, depending on Type. Nothing happens
 * while a building is being moved or while either manager is missing.
 */
using UnityEngine;

public class OpenProfilePanel : MonoBehaviour {

    public enum ProfileType {
        NONE,
        GANG,
        PLAYER
    }

    public ProfileType Type;

    void OnClick()
    {
        if (!GUIManager.Instance || !GameManager.Instance) {
            return;
        }

        if (BuildingManager.Instance.IsBuildingBeingMoved()) {
            return;
        }

        // NONE, or any other value, leaves the click without effect.
        switch(Type) {
        case ProfileType.GANG:            
            GUIManager.Instance.ShowProfile(GameManager.Instance.getTribeId(), PanelContainer.ContainerID.GANGPROFILE);
            break;
        case ProfileType.PLAYER:
            GUIManager.Instance.ShowProfile(GameManager.Instance.GetPlayerId(), PanelContainer.ContainerID.PLAYERPROFILE);
            break;
        }
    }
}
