/*
 * Starts a player-versus-player attack on click, once a lighthouse above level 1 and a non-empty
 * battle deck are in place. The target field picks the route. A fixed marker loads the player's
 * own stronghold as an enemy level. An empty target fetches an opponent from the server if enough
 * rum is held. Any other value is checked as a player ID. Every remote target must pass an online
 * check and then a shield check before the level loads, and rum is deducted only for a
 * server-chosen opponent.
 */
using System.Collections;
using UnityEngine;

public class LoadPVP : MonoBehaviour
{
  public string scene;
  public string target;
  public string playerName;
  public int price;
  /// <summary>
  /// Set only after an opponent is fetched from the server, so the shield callback charges price
  /// only on that route.
  /// </summary>
  private bool m_bSpending;

  private void OnClick() {
    // Without any lighthouse, the click does nothing at all.
    if (!BuildingManager.Instance.HasLighthouse())
      return;
    // The collider is disabled on every click that gets past the lighthouse check, and nothing in
    // this class enables it again.
    if ((bool) (UnityEngine.Object) this.GetComponent<Collider>())
      this.GetComponent<Collider>().enabled = false;
    string empty = string.Empty;
    if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) <= 1)
    {
      empty = Language.Get("ERROR_NEEDS_LIGHTHOUSE", "Errors");
      GUIManager.Instance.ShowImportantMessage(empty);
    }
    else if (CardManager.BattleDeck.Count <= 0)
    {
      empty = Language.Get("ERROR_NEED_UNITS", "Errors");
      if (empty.Length > 0)
        GUIManager.Instance.ShowImportantMessage(empty);
    }
    else if (target == "PlayerHimSelf")
    {
      GUIManager.Instance.HideIndicators();
      GUIManager.Instance.HideHUD();
      GUIManager.Instance.HideCurrentInGamePanel();
      GUIManager.Instance.ShowLoadingScreen();
      GameManager.Instance.LoadLevel(this.scene, LevelType.ENEMY_STRONGHOLD, GameManager.Instance.GetPlayerId(), GameManager.Instance.GetPlayerName());
    }else if (target == string.Empty) {
      // Rum is only compared here; it is deducted after the level load starts.
      if (GameManager.Instance.LocalPlayerRumAmount() >= (long) price) {
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/target/" + GameManager.Instance.GetPlayerId(), (Hashtable) null, (System.Action<string>) (response => {
          JSONObject jdata = new JSONObject(response, -2, false, false);
          // A response without a target field ends the attempt with no message.
          if (!jdata.HasField("target"))
            return;
          // The fetched target and name overwrite the fields, so a later click takes the
          // explicit-target branch.
          target = jdata["target"].str;
          playerName = !jdata.HasField("name") ? string.Empty : jdata["name"].str;
          if (!NetworkManager.IsAValidPlayerId(target)) {
            Debug.LogError(this.name + ": Target '" + this.target + "' is not valid object id!");
          } else {
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/playeractive/" + this.target, (Hashtable) null, new System.Action<string>(this.IfTargetOnlineClickAlert)));
            m_bSpending = true;
          }
        }
        ), false, 5000));
      } else {
          string message = Language.Get("ERROR_OUT_OF_RUM", "Errors");
          GUIManager.Instance.ShowImportantMessage(message);
      }
    }
    else
    {
      if (!NetworkManager.IsAValidPlayerId(target))
      {
        Debug.LogError(this.name + ": Target '" + this.target + "' is not valid object id!");
      }
      else
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/playeractive/" + this.target, (Hashtable) null, new System.Action<string>(this.IfTargetOnlineClickAlert), false, 5000));
    }
  }

  private void IfTargetOnlineClickAlert(string response)
  {
    JSONObject jsonObject = new JSONObject(response, -2, false, false);
    bool flag = false;
    // A missing active field is treated as offline.
    if (jsonObject["active"] != null)
      flag = jsonObject["active"].b;
    if (flag)
    {
      string message = "Can't attack. Target is online!";
      GUIManager.Instance.ShowImportantMessage(message);
    }else
      NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/shield/" + this.target, (Hashtable) null, (System.Action<string>) (response2 =>
      {
        JSONObject shieldJson = new JSONObject(response2, -2, false, false);
        bool shieldActive = false;
        if (shieldJson["active"] != null)
          shieldActive = shieldJson["active"].b;
        if (shieldActive)
        {
          string message = Language.Get("IMMUNITY_ERROR", "Errors");
          GUIManager.Instance.ShowImportantMessage(message);
        }
        else
        {
          GUIManager.Instance.HideIndicators();
          GUIManager.Instance.HideHUD();
          GUIManager.Instance.HideCurrentInGamePanel();
          GUIManager.Instance.ShowLoadingScreen();
          // Marks the target as under attack on the server, with no callback, before loading.
          NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/underattack/" + this.target, (Hashtable) null, (System.Action<string>) null));
          GameManager.Instance.LoadLevel(this.scene, LevelType.ENEMY_STRONGHOLD, this.target, this.playerName);
          if (!this.m_bSpending)
            return;
          GameManager.Instance.RemoveRum(price);
        }
      })));
  }
}
