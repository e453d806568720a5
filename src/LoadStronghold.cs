/*
 * Loads a stronghold level on click. The local player's own ID gives their home level, and any
 * other ID an enemy stronghold. Clicks are ignored while the loading screen is on, while a
 * building is being moved, or after one click since the object was last enabled.
 */
using UnityEngine;

public class LoadStronghold : MonoBehaviour
{
  public string UserId;
  public string scene;
  private bool m_clicked;

  /// <summary>
  /// Re-enabling the object allows one more click.
  /// </summary>
  private void OnEnable()
  {
    this.m_clicked = false;
  }

  private void OnClick() {
    if (this.m_clicked || GUIManager.Instance.loadingSreenIsOn || BuildingManager.Instance.IsBuildingBeingMoved())
      return;
    m_clicked = true;
    GUIManager.Instance.HideHUD();
    GUIManager.Instance.HideCurrentInGamePanel();
    GUIManager.Instance.HideIndicators();
    GUIManager.Instance.ShowLoadingScreen();
    GameManager.Instance.SyncEnabled = false;
    GameManager.Instance.SetLevelTutorialStatus(1);
    // IDs shorter than two characters fall back to the local player, which makes the level type
    // PLAYER_STRONGHOLD.
    if (string.IsNullOrEmpty(this.UserId) || this.UserId.Length < 2)
      this.UserId = GameManager.Instance.GetPlayerId();
    LevelType levelType = !(GameManager.Instance.GetPlayerId() == this.UserId) ? LevelType.ENEMY_STRONGHOLD : LevelType.PLAYER_STRONGHOLD;
    PirateEventCreator.DidNotFindOpponent("ENEMY_STRONGHOLD");
    PirateEventCreator.LevelLoadingPoint = PirateEventCreator.LoadingPoint.POST;
    GameManager.Instance.LoadLevel(this.scene, levelType, this.UserId, string.Empty);
  }
}
