/*
 * Runs the quick battle button: the click checks for a lighthouse and a non-empty battle deck,
 * warns about ending immunity while a shield is active, then searches the server for a target and
 * loads that player's stronghold. FindOpponent sends the request, and its callback parses the JSON
 * reply, searches again when the same target repeats, checks the id and name, then calls
 * LoadOpponent. The target fields and the repeat counter are kept on the component between
 * callbacks.
 */
using UnityEngine;

using System;

public class QuickBattle : MonoBehaviour
{
	private void OnClick()
	{
		if (!BuildingManager.Instance.HasLighthouse())
		{
			return;
		}
		if (CardManager.BattleDeck.Count <= 0)
		{
			string text = Language.Get("ERROR_NEED_UNITS", "Errors");
			// An empty localized string shows no message, but the click still stops here.
			if (text.Length > 0)
			{
				GUIManager.Instance.ShowImportantMessage(text);
			}
			return;
		}
		// A positive interval means the player's immunity is still running: attacking ends it, so
		// the player is warned first.
		TimeSpan interval = GameManager.Instance.LocalPlayerData.GetShieldEndTimeSeconds() - NetworkManager.GetCurrentUTCTime();
		if (interval > TimeSpan.Zero)
		{
			string caption = Language.Get("IMMUNITY_WARNING_TITLE", "Text");
			string message = Language.Get("IMMUNITY_WARNING_MESSAGE", "Text");
			string button = Language.Get("IMMUNITY_WARNING_BUTTON", "Text");
			GUIManager.Instance.ShowOkDialog(caption, message, button, new Action<OkDialog>(this.OnRebornAgree), null);
		}
		else
		{
			this.FindOpponent();
		}
	}

	/// <summary>
	/// Runs when the immunity dialog is confirmed, so the search starts only after the warning.
	/// </summary>
	private void OnRebornAgree(OkDialog obj)
	{
		this.FindOpponent();
	}

	private void FindOpponent()
	{
		// The view mode is set before the request, so it stays in attack preparation while the
		// search runs.
		GameManager.Instance.CurrentLevel.ViewMode = ViewMode.PREPARE_ATTACK;
		if (GUIManager.Instance)
		{
			UIPanel uipanel = GUIManager.Instance.ShowPurchaseConnectingDialog();
			if (uipanel)
			{
				this.PurchaseDialog = uipanel.gameObject;
			}
			else
			{
				this.PurchaseDialog = null;
			}
		}
		if (NetworkManager.Instance && GameManager.Instance)
		{
			NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/target/" + GameManager.Instance.GetPlayerId(), null, delegate(string resultStr)
			{
				// Unity reports a destroyed component as null, so a reply that arrives after this
				// object is gone is ignored.
				if (this == null)
				{
					return;
				}
				if (resultStr == null)
				{
					return;
				}
				// The connecting dialog is removed before parsing, so every outcome below runs
				// without it.
				UnityEngine.Object.Destroy(this.PurchaseDialog);
				JSONObject jsonobject = new JSONObject(resultStr, -2, false, false);
				if (!jsonobject.HasField("target"))
				{
					string caption = Language.Get("NO_TARGET_TITLE", "Text");
					string message = Language.Get("NO_TARGET_MESSAGE_2", "Text");
					string button = Language.Get("PURCHASE_BUTTON", "Store");
					GUIManager.Instance.ShowOkDialog(caption, message, button, null, null);
					PirateEventCreator.DidNotFindOpponent("BATTLE_SEARCH");
					return;
				}
				this._targetId = jsonobject["target"].str;
				// A repeat of the previous target triggers a new search; after ten repeats the
				// player is told that no other player is available.
				if (this._targetId == this.lastTargetId)
				{
					this.retries++;
					if (this.retries >= 10)
					{
						GUIManager.Instance.ShowNoPlayersAvailableDialog();
						return;
					}
					// A new search shows another connecting dialog and sends a fresh request.
					this.FindOpponent();
					return;
				}
				this.lastTargetId = this._targetId;
				if (!NetworkManager.IsAValidPlayerId(this._targetId))
				{
					Debug.LogError(base.name + ": Target '" + this._targetId + "' is not valid object id!", null);
					return;
				}
				if (!jsonobject.HasField("name"))
				{
					// A reply without a name still loads the target, with an empty name.
					this._targetName = string.Empty;
				}
				else
				{
					this._targetName = jsonobject["name"].str;
				}
				PirateEventCreator.PreviousLevelName = this._targetName;
				this.LoadOpponent();
			}, false, 0));
		}
	}

	private void LoadOpponent()
	{
		PirateEventCreator.HowPlayerEndedHere = PirateEventCreator.VisitSource.RandomBattle;
		PirateEventCreator.LevelLoadingPoint = PirateEventCreator.LoadingPoint.PRE;
		GUIManager.Instance.HideIndicators();
		GUIManager.Instance.HideHUD();
		GUIManager.Instance.HideCurrentInGamePanel();
		GUIManager.Instance.ShowLoadingScreen();
		RaidManager.Instance._attackType = RaidManager.AttackType.REGULAR_PVP_BATTLE;
		// The scene comes from the public field, and the fetched id and name select whose
		// stronghold is loaded.
		GameManager.Instance.LoadLevel(this._sceneName, LevelType.FRIEND_STRONGHOLD, this._targetId, this._targetName);
		MissionManager.Instance.IncStat(MissionManager.StatsTypes.PLAYERS_VISITED, 1);
		PirateEventCreator.DeltaDNA("Button clicked", string.Empty, "Quick battle", "Button", 0.0);
	}

	private string _targetId;

	private string lastTargetId;

	private int retries;

	private string _targetName;

	public string _sceneName;

	private GameObject PurchaseDialog;
}
