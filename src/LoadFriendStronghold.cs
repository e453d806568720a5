/*
 * Handles a click that visits or attacks another player's stronghold. SetData supplies the scene,
 * target ID, name and brawl flag, and SetSource supplies the visit source. A click is ignored once
 * a load request has started or while the shared static flag is set. Objects whose name contains
 * "attack" first ask the server whether the target is online or shielded, then show a warning if
 * the local player's own shield is still running. Other objects load directly in visit mode. The
 * level load itself always runs inside the callback of a further player-active request.
 */
using UnityEngine;
using System;
using System.Collections;

public class LoadFriendStronghold : MonoBehaviour
{
  private string m_scene;
  private string m_UserID;
  private string m_Name;
  /// <summary>
  /// Stays -1 until LoadFriendLevel starts its request; any other value makes HandleClick return at
  /// once.
  /// </summary>
  private int m_ConnectionId = -1;
  private UIPanel m_ConnectPopup;
  private bool m_IsQuestMatch;
  /// <summary>
  /// The flag is static, so one pending click blocks every instance. Awake clears it, and
  /// CancelLoading clears it when a warning dialog is dismissed.
  /// </summary>
  private static bool ClickCounter;
  private PirateEventCreator.VisitSource m_visitSource;

  public void SetData(string UserID, string Name, bool isBrawl, string scene = "Stronghold_Var_01")
  {
    m_scene = scene;
    m_UserID = UserID;
    m_Name = Name;
    m_IsQuestMatch = isBrawl;
  }

  public void SetName(string Name) {
    m_Name = Name;
  }

  public void SetSource(PirateEventCreator.VisitSource source) {
    m_visitSource = source;
  }

  private void Awake()
  {
    ClickCounter = false;
  }

  private void OnClick() {
    HandleClick();
  }

  internal void HandleClick() {
    if (m_ConnectionId != -1)
      return;
    if (ClickCounter)
      return;
    // The flag is raised before validation, so an invalid or self target leaves it set until an
    // Awake or a cancel clears it.
    ClickCounter = true;
    if (!NetworkManager.IsAValidPlayerId(m_UserID))
    {
      Debug.LogError(this.name + ": Target '" + this.m_UserID + "' is not valid object id!");
    }
    else
    {
      if (GameManager.Instance.IsMe(m_UserID))
      {
        Debug.LogError(this.name + ": Can't visit self!");
      }
      else
      {
        // Uses the GameObject's name, not m_Name, to choose attack over visit.
        if (name.ToLower().Contains("attack"))
        {
          GameManager.Instance.CurrentLevel.ViewMode = ViewMode.PREPARE_ATTACK;
          m_ConnectPopup = GUIManager.Instance.ShowPurchaseConnectingDialog();
          NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/playeractive/" + this.m_UserID, (Hashtable) null, new Action<string>((string data) => {
            JSONObject jsonObject = new JSONObject(data, -2, false, false);
            if (jsonObject.HasField("active"))
            {
              // The target is online: close the connecting popup and show a warning whose buttons
              // both call CancelLoading.
              if (jsonObject["active"].b)
              {
                UnityEngine.GameObject.Destroy((UnityEngine.Object) this.m_ConnectPopup.gameObject);
                string okButtonLable = Language.Get("ONLINE_WARNING_TITLE", "Text");
                string okdialogText = Language.Get("ONLINE_ERROR", "Errors");
                string buttonLabel = Language.Get("IMMUNITY_WARNING_BUTTON", "Text");
                GUIManager.Instance.ShowOkDialog(okButtonLable,  okdialogText, buttonLabel, new System.Action<OkDialog>(this.CancelLoading), new System.Action<OkDialog>(this.CancelLoading));
                return;
              }
            }
            // The target is not online: check its shield next, then either warn or continue to
            // ConnectToServer.
            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/shield/" + this.m_UserID, (Hashtable) null, (System.Action<string>) (response2 =>
            {
              // The component can be destroyed while the request is in flight, so the callback
              // stops if it compares equal to null.
              if ((UnityEngine.Object) this == (UnityEngine.Object) null)
                return;
              if ((bool) (UnityEngine.Object) this.m_ConnectPopup)
                UnityEngine.GameObject.Destroy((UnityEngine.Object) this.m_ConnectPopup.gameObject);
              JSONObject shieldJson = new JSONObject(response2, -2, false, false);
              // A missing active field counts as no shield.
              if (shieldJson.GetBool("active", false))
              {
                if ((bool) (UnityEngine.Object) GUIManager.Instance)
                {
                  string okButtonLable = Language.Get("IMMUNITY_WARNING_TITLE", "Text");
                  string okdialogText = Language.Get("IMMUNITY_ERROR", "Errors");
                  string buttonLabel = Language.Get("IMMUNITY_WARNING_BUTTON", "Text");
                  GUIManager.Instance.ShowOkDialog(okButtonLable, okdialogText, buttonLabel, new System.Action<OkDialog>(this.CancelLoading), new System.Action<OkDialog>(this.CancelLoading));
                }
              }
              else
                this.ConnectToServer();
            }))); return;
          })));
        }
        else
        {
          GameManager.Instance.CurrentLevel.ViewMode = ViewMode.VISIT;
          this.LoadFriendLevel();
        }
      }
    }
  }

  private void Okbutton(OkDialog dialog)
  {
    this.LoadFriendLevel();
  }

  private void CancelLoading(OkDialog dialog)
  {
    ClickCounter = false;
  }

  private void LoadFriendLevel()
  {
    // Storing the returned ID blocks further clicks. The response body is ignored; the callback
    // only hides the interface and loads the level.
    this.m_ConnectionId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/playeractive/" + this.m_UserID, (Hashtable) null, (System.Action<string>) (response =>
    {
      GUIManager.Instance.HideIndicators();
      GUIManager.Instance.HideHUD();
      GUIManager.Instance.HideCurrentInGamePanel();
      GUIManager.Instance.ShowLoadingScreen();
      if (this.m_IsQuestMatch)
        RaidManager.Instance._attackType = RaidManager.AttackType.BRAWL_MATCH;
      else
        RaidManager.Instance._attackType = RaidManager.AttackType.REGULAR_PVP_BATTLE;
      GameManager.Instance.LoadLevel(this.m_scene, LevelType.FRIEND_STRONGHOLD, m_UserID, this.m_Name);
      MissionManager.Instance.IncStat(MissionManager.StatsTypes.PLAYERS_VISITED);
    })));
    // Set immediately, before the request completes.
    PirateEventCreator.HowPlayerEndedHere = m_visitSource;
  }

  private void ConnectToServer()
  {
    if (!(bool) (UnityEngine.Object) GUIManager.Instance || !(bool) (UnityEngine.Object) GameManager.Instance)
      return;
    GUIManager.Instance.HideCurrentInGamePanelImmediate();
    // Remaining time on the local player's own shield. For example, an end time 90 seconds ahead
    // gives a positive span, so a dialog appears whose OK loads the level and whose cancel clears
    // the click flag. A zero or past end time loads at once.
    TimeSpan timeSpan = GameManager.Instance.LocalPlayerData.GetShieldEndTimeSeconds() - NetworkManager.GetCurrentUTCTime();
    if (timeSpan > TimeSpan.Zero)
    {
      string okButtonLable = Language.Get("IMMUNITY_WARNING_TITLE", "Text");
      string okdialogText = Language.Get("IMMUNITY_WARNING_MESSAGE", "Text");
      string buttonLabel = Language.Get("IMMUNITY_WARNING_BUTTON", "Text");
      GUIManager.Instance.ShowOkDialog(okButtonLable, okdialogText, buttonLabel, new System.Action<OkDialog>(this.Okbutton), new System.Action<OkDialog>(this.CancelLoading));
    }
    else
      this.LoadFriendLevel();
  }
}
