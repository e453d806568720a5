/*
 * A mansion building that stores gold and rum and floats two screen indicators above itself. The
 * storage overrides read Data, and space left is capacity minus the stored amount. On the player's
 * stronghold, once the main tutorials are done and a lighthouse exists, Start launches
 * cardIndicatorWaiter, which adds a card indicator once draws are known and a card game is active
 * and available. LateUpdate keeps both indicators at the mansion's screen position, hides the
 * mission indicator while the card indicator exists, and removes the card indicator when the game
 * is no longer available. setMissionIndicatorState creates or destroys the mission indicator, and
 * OnDisable destroys both indicators.
 */
using System;
using System.Collections;
using UnityEngine;

public class BuildingMansion : Building
{
	/// <summary>
	/// Non-null from when cardIndicatorWaiter adds it until LateUpdate or OnDisable destroys it.
	/// </summary>
	private GameObject cardIndicatorUIObject;

	public GameObject missionIndicatorEffect;

	/// <summary>
	/// World-space height above the mansion at which the mission indicator is projected to the
	/// screen.
	/// </summary>
	public float MissionIndicatorHeight = 5.5f;

	/// <summary>
	/// Its existence, not its active state, is what missionIndicatorVisible reports.
	/// </summary>
	private GameObject missionIndicatorObject;

	public bool missionIndicatorVisible()
	{
		return missionIndicatorObject != null;
	}

	/// <summary>
	/// Fills {X} with stored gold and {Y} with gold capacity, e.g. 300 and 1000.
	/// </summary>
	public override string GetValueString()
	{
		return Language.Get("STORAGE_SPACE","Buildings").Replace("{X}", Data.GoldAmount.ToString()).Replace("{Y}", Data.GetGoldStorageSpace(true).ToString());
	}

	public override float GetValueMin()
	{
		return 0f;
	}

	public override float GetValueMax()
	{
		return Data.GetGoldStorageSpace(true);
	}

	public override float GetValueCurrent()
	{
		return Data.GoldAmount;
	}

	public override bool HasGoldStorageSpace()
	{
		return true;
	}

	public override int GetGoldStorageMaxSpace()
	{
		return Data.GetGoldStorageSpace(true);
	}

	public override int GetGoldStorageSpaceLeft()
	{
		// E.g. a capacity of 1000 with 300 stored gives 700.
		return Data.GetGoldStorageSpace(true) - Data.GoldAmount;
	}

	public override int GetGoldAmountInStorage()
	{
		return Data.GoldAmount;
	}

	public override bool HasRumStorageSpace()
	{
		return true;
	}

	public override int GetRumStorageMaxSpace()
	{
		return Data.RumStorageSpace;
	}

	public override int GetRumStorageSpaceLeft()
	{
		return Data.RumStorageSpace - Data.RumAmount;
	}

	public override int GetRumAmountInStorage()
	{
		return Data.RumAmount;
	}

	public override void Start()
	{
		base.Start();
		AllowAnimationCulling = false;
		if (!GameManager.Instance)
		{
			return;
		}
		if ((bool)TutorialsManager.Instance && (bool)BuildingManager.Instance && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo() && BuildingManager.Instance.HasLighthouse())
		{
			StartCoroutine(cardIndicatorWaiter());
		}
	}

	private IEnumerator cardIndicatorWaiter()
	{
		// The card game's state is only checked after draws arrive; if no card game is active or
		// available, the coroutine ends and no indicator appears.
		while (!GameManager.Instance.drawsReceived)
		{
			yield return null;
		}
		if (!GameManager.Instance.IsDailyCardGameActive() || !GameManager.Instance.IsCardGameAvailable)
		{
			yield break;
		}
		// The indicator is added only once the HUD exists and the mansion is not being moved.
		while (HUDPanel.instance == null || BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			yield return null;
		}
		if ((bool)GUIManager.Instance)
		{
			cardIndicatorUIObject = GUIManager.Instance.AddCardIndicator();
			GameManager.Instance.IsCardGameAvailable = true;
		}
	}

	public override void OnPress()
	{
		// While a card game is available, a tap starts it (as its indicator does) instead of the
		// normal building action.
		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo() && GameManager.Instance.IsCardGameAvailable)
		{
			GameManager.Instance.ShowDailyCardGame();
			GUIManager.Instance.HideCardIndicator();
		}
		else
		{
			base.OnPress();
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();
		if (missionIndicatorObject != null)
		{
			// Both indicators are destroyed on disable so that no screen indicator stays up for a
			// disabled mansion.
			UnityEngine.Object.Destroy(missionIndicatorObject);
			missionIndicatorObject = null;
		}
		if ((bool)cardIndicatorUIObject)
		{
			UnityEngine.Object.Destroy(cardIndicatorUIObject);
			cardIndicatorUIObject = null;
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (missionIndicatorObject != null && missionIndicatorObject.activeSelf)
		{
			Vector3 position = cachedTransform.position;
			// The world position raised by MissionIndicatorHeight is projected to the screen, and
			// z is zeroed for the UI.
			Vector3 positionOnScreen = ToolKit.GetPositionOnScreen(position + Vector3.up * MissionIndicatorHeight);
			missionIndicatorObject.transform.localPosition = new Vector3(positionOnScreen.x, positionOnScreen.y, 0f);
		}
		if (cardIndicatorUIObject != null)
		{
			if (missionIndicatorObject != null)
			{
				// The card indicator takes priority: the mission indicator is hidden every frame
				// the card indicator exists and is shown again once it is removed.
				NGUITools.SetActive(missionIndicatorObject, false);
			}
			if (!GameManager.Instance.IsCardGameAvailable)
			{
				UnityEngine.Object.Destroy(cardIndicatorUIObject);
				cardIndicatorUIObject = null;
				if (missionIndicatorObject != null)
				{
					NGUITools.SetActive(missionIndicatorObject, true);
				}
			}
			else
			{
				Vector3 position2 = cachedTransform.position;
				// The card indicator sits lower than the mission indicator: 3.5 units above the
				// mansion against MissionIndicatorHeight, which is 5.5 by default.
				Vector3 positionOnScreen2 = ToolKit.GetPositionOnScreen(position2 + Vector3.up * 3.5f);
				cardIndicatorUIObject.transform.localPosition = new Vector3(positionOnScreen2.x, positionOnScreen2.y, 0f);
			}
		}
	}

	internal void setMissionIndicatorState(bool state)
	{
		// On levels other than the player stronghold the call is ignored; with no GameManager or
		// no current level it still proceeds.
		if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			return;
		}
		if (state)
		{
			// The indicator is created once and reused; later calls with true only reactivate it.
			if (missionIndicatorObject == null)
			{
				missionIndicatorObject = GUIManager.Instance.AddMissionIndicator();
				if ((bool)missionIndicatorObject)
				{
					MissionIndicator component = missionIndicatorObject.GetComponent<MissionIndicator>();
					if ((bool)component)
					{
						component.Building = this;
					}
					TweenScale tweenScale = null;
					tweenScale = missionIndicatorObject.GetComponent<TweenScale>();
					if (tweenScale == null)
					{
						tweenScale = missionIndicatorObject.AddComponent<TweenScale>();
					}
					if (tweenScale != null)
					{
						// Pulse: the scale ping-pongs between 0.85 and 1.25 over one second and
						// starts after a random delay of 0.5 to 1 second.
						tweenScale.from = new Vector3(0.85f, 0.85f, 0.85f);
						tweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
						tweenScale.duration = 1f;
						tweenScale.style = UITweener.Style.PingPong;
						tweenScale.method = UITweener.Method.BounceOut;
						tweenScale.ResetToBeginning();
						tweenScale.enabled = true;
						tweenScale.delay = UnityEngine.Random.Range(0.5f, 1f);
					}
				}
			}
			if (!NGUITools.GetActive(missionIndicatorObject))
			{
				NGUITools.SetActive(missionIndicatorObject, true);
			}
		}
		else if (missionIndicatorObject != null)
		{
			UnityEngine.Object.Destroy(missionIndicatorObject);
			missionIndicatorObject = null;
		}
	}
}
