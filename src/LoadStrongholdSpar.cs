/*
 * On click, loads the fixed default stronghold scene as an enemy stronghold owned by the local
 * player.
 */
using UnityEngine;

public class LoadStrongholdSpar : MonoBehaviour
{
  public void OnClick()
  {
    GUIManager.Instance.HideHUD();
    GUIManager.Instance.HideCurrentInGamePanel();
    GameManager.Instance.LoadLevel("Stronghold_Var_01", LevelType.ENEMY_STRONGHOLD, GameManager.Instance.GetPlayerId(), string.Empty);
  }
}
