/*
 * Runs a "next opponent" button. A click goes ahead only when the attack script allows clicks, no
 * building is being moved and the network is initialized. It then disables the buttons and starts
 * a coroutine that checks the rum price, offering a top-up dialog when the player is short. Once
 * paid, FindOpponent asks the server for a target based on the attack type. GetPlayerCallback
 * searches again on a repeated or self target, then checks that the target is active and loads
 * their stronghold. Static curName keeps the last target's name across instances.
 */
using System;
using System.Collections;
using UnityEngine;

public class NextButton : MonoBehaviour
{
	public UIButton _attackButton;

	public BeginAttack _attackScript;

	private GameObject thisObject;

	/// <summary>
	/// Request handles are kept so OnDisable can cancel any request still in flight.
	/// </summary>
	private int reqListener;

	private int reqListener2;

	/// <summary>
	/// Counts repeated and self targets; once it reaches 10 on a repeated name, the search stops
	/// with the no-players dialog.
	/// </summary>
	private int retries;

	private static string targetName = string.Empty;

	public string scene;

	/// <summary>
	/// Name of the last accepted target, or whatever SetPlayer stored; each new target's name is
	/// compared against it to avoid the same opponent twice.
	/// </summary>
	private static string curName = string.Empty;

	public int priceForNext;

	private string id;

	private void Awake()
	{
		// Setting the price to zero here overrides any inspector value, so a search costs no rum
		// unless priceForNext is set after Awake.
		this.priceForNext = 0;
		this.thisObject = base.gameObject;
	}

	private void OnEnable()
	{
		// Each enable adds both handlers and OnDisable removes the same pair, so repeated enable
		// and disable cycles don't stack duplicate click handlers.
		UIEventListener.Get(this.thisObject).onClick = (UIEventListener.VoidDelegate)Delegate.Combine(UIEventListener.Get(this.thisObject).onClick, new UIEventListener.VoidDelegate(this.OnButtonClicked));
		UIEventListener.Get(this.thisObject).onClick = (UIEventListener.VoidDelegate)Delegate.Combine(UIEventListener.Get(this.thisObject).onClick, new UIEventListener.VoidDelegate(PirateEventCreator.NextOpponent));
		this.ButtonEnabled();
	}

	private void OnDisable()
	{
		// Cancelling is skipped when no NetworkManager instance exists.
		if (NetworkManager.Instance)
		{
			NetworkManager.Instance.CancelNetworkRequest(this.reqListener);
			NetworkManager.Instance.CancelNetworkRequest(this.reqListener2);
		}
		if (this.thisObject != null)
		{
			UIEventListener.Get(this.thisObject).onClick = (UIEventListener.VoidDelegate)Delegate.Remove(UIEventListener.Get(this.thisObject).onClick, new UIEventListener.VoidDelegate(this.OnButtonClicked));
			UIEventListener.Get(this.thisObject).onClick = (UIEventListener.VoidDelegate)Delegate.Remove(UIEventListener.Get(this.thisObject).onClick, new UIEventListener.VoidDelegate(PirateEventCreator.NextOpponent));
		}
	}

	private void OnButtonClicked(GameObject btn)
	{
		if (this._attackScript != null && !this._attackScript.ClickEnabled)
		{
			return;
		}
		if (BuildingManager.Instance.IsBuildingBeingMoved())
		{
			return;
		}
		if (!NetworkManager.m_Initialized)
		{
			string msg = Language.Get("ERROR_DISABLED", "Errors");
			GUIManager.Instance.ShowImportantMessage(msg);
			return;
		}
		// Disabling both buttons before the coroutine starts blocks repeat clicks while a search
		// is pending; failure paths turn them back on through ButtonEnabled.
		UIButton component = base.GetComponent<UIButton>();
		if (component != null)
		{
			component.isEnabled = false;
		}
		if (this._attackButton)
		{
			this._attackButton.isEnabled = false;
		}
		base.StartCoroutine(this.OnButtonClickedCoroutine());
		GameManager.Instance.m_levelLocked = false;
	}

	private void ButtonEnabled()
	{
		if (this.thisObject != null)
		{
			UIButton component = this.thisObject.GetComponent<UIButton>();
			if (component)
			{
				component.isEnabled = true;
				component.UpdateColor(false);
			}
		}
		if (this._attackButton)
		{
			this._attackButton.isEnabled = true;
		}
	}

	private IEnumerator OnButtonClickedCoroutine()
	{
		// Example: with 30 rum and a price of 50, the dialog asks for 20 more; after it closes the
		// amount is read again, and if it is still below 50 the out-of-rum message is shown.
		int resources = GameManager.Instance.LocalPlayerRumAmount();
		if (resources < this.priceForNext)
		{
			UIPanel notEnoughDialog = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, this.priceForNext - resources);
			// Polls once per frame until the dialog reports it has closed.
			while (GUIManager.Instance.NotEnoughDialogOpen)
			{
				yield return null;
			}
			if (notEnoughDialog)
			{
				UnityEngine.Object.Destroy(notEnoughDialog.gameObject);
			}
			resources = GameManager.Instance.LocalPlayerRumAmount();
		}
		if (resources < this.priceForNext)
		{
			string msg = Language.Get("ERROR_OUT_OF_RUM", "Errors");
			GUIManager.Instance.ShowImportantMessage(msg);
			this.ButtonEnabled();
		}
		else
		{
			GameManager.Instance.RemoveRum(this.priceForNext);
			this.FindOpponent();
			yield break;
		}
		yield break;
	}

	private void FindOpponent()
	{
		// Only these two attack types start a request; for any other type the buttons stay
		// disabled.
		if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
		{
			this.reqListener = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/target/" + GameManager.Instance.GetPlayerId(), null, new Action<string>(this.GetPlayerCallback), false, 0));
		}
		else if (RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
		{
			// A brawl search first asks whether brawl combat is enabled, and requests a league
			// target only when the returned "value" is true.
			NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_COMBAT_ENABLED", delegate(string status)
			{
				JSONObject statusJson = new JSONObject(status, -2, false, false);
				if (statusJson["value"].b)
				{
					this.reqListener = NetworkManager.Instance.BeginNetworkRequest(new RandomLeagueTargetRequest(new Action<string>(this.GetPlayerCallback), null, false));
				}
				else
				{
					this.ButtonEnabled();
				}
			}, false));
		}
	}

	private void GetPlayerCallback(string res)
	{
		this.reqListener = -1;
		JSONObject jsonobject = new JSONObject(res, -2, false, false);
		if (!jsonobject.HasField("target"))
		{
			this.ButtonEnabled();
			return;
		}
		NextButton.targetName = ((!jsonobject.HasField("name")) ? string.Empty : jsonobject["name"].str);
		// A target matching the previous name triggers another search until the retry count
		// reaches 10.
		if (NextButton.targetName.Equals(NextButton.curName))
		{
			Debug.LogError(base.name + ": Got same player as before!");
			this.retries++;
			if (this.retries >= 10)
			{
				Debug.LogError(base.name + ": Only one other player available");
				GUIManager.Instance.ShowNoPlayersAvailableDialog();
				this.ButtonEnabled();
			}
			else
			{
				this.FindOpponent();
			}
			return;
		}
		NextButton.curName = NextButton.targetName;
		this.id = jsonobject["target"].str;
		// A self target also counts as a retry, but searches again without checking the limit.
		if (GameManager.Instance.GetPlayerId() == this.id)
		{
			Debug.LogError(base.name + ": Can't visit self!");
			this.retries++;
			this.FindOpponent();
			return;
		}
		if (!NetworkManager.IsAValidPlayerId(this.id))
		{
			Debug.LogError(base.name + ": Target '" + this.id + "' is not valid object id!");
			this.ButtonEnabled();
			return;
		}
		// The level loads only from this callback; the response text itself isn't read.
		this.reqListener2 = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/playeractive/" + this.id, null, delegate(string response)
		{
			GameManager.Instance.RemoveRum(this.priceForNext);
			EventManager.Instance.AddEvent(PirateEventCreator.SearchPvPAny(this.retries));
			GUIManager.Instance.HideIndicators();
			GUIManager.Instance.HideHUD();
			GUIManager.Instance.HideCurrentInGamePanel();
			GUIManager.Instance.ShowLoadingScreen();
			GameManager.Instance.LoadLevel(this.scene, LevelType.FRIEND_STRONGHOLD, this.id, NextButton.targetName);
			MissionManager.Instance.IncStat(MissionManager.StatsTypes.PLAYERS_VISITED, 1);
			PirateEventCreator.HowPlayerEndedHere = PirateEventCreator.VisitSource.NextButton;
			PirateEventCreator.PreviousLevelName = NextButton.targetName;
		}, false, 0));
	}

	/// <summary>
	/// Lets other code record a name so the next search treats it as already visited.
	/// </summary>
	public static void SetPlayer(string name)
	{
		NextButton.curName = name;
	}
}
