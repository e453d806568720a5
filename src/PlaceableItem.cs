/*
 * Drives a battle consumable that the player aims by tapping the ground. Init takes quantity and
 * cooldown from its BattleCardButton, and OnActivate makes it the single active item listening to
 * TouchManager.onRelease. The next release outside the GUI either cancels (raid simulation,
 * seagull hit) or uses the item. A use reports the consumable, starts the card cooldown, runs the
 * subclass's ActualAction at the grounded hit point, records a replay event in stronghold levels
 * and lowers the shown amount. Every instance sits in a static list so it can be found by powerup
 * type, and ReplayAction runs the effect without touch input.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaceableItem : Item
{
    public PowerupType powerupType = PowerupType.GrenadeBomb;
    protected Vector3 hitPos;

    private int remainingItems;
    /// <summary>
    /// Registry of live instances shared by all subclasses: each adds itself in Awake and removes
    /// itself in OnDestroy.
    /// </summary>
    private static List<PlaceableItem> allItemInstances = new List<PlaceableItem>();

    internal BattleCardButton CachedButton;

    /// <summary>
    /// Guards against subscribing OnTouchReleased twice and against removing a handler that was
    /// never added.
    /// </summary>
    private bool hasListener;
    
    protected float durationForReplay;

    protected override void Awake()
    {
        IsCombatItem = true;
        base.Awake();

        allItemInstances.Add(this);
    }

	/// <summary>
	/// Returns the first live instance with a matching powerup type, skipping destroyed entries, or
	/// null when none match.
	/// </summary>
	public static PlaceableItem GetItemByType(PowerupType type)
	{
		foreach (PlaceableItem possibleInstance in allItemInstances)
		{
			if (possibleInstance == null)
			{
				continue;
			}
			
			if (possibleInstance.powerupType == type)
			{
				return possibleInstance;
			}
		}
		return null;
	}

    public void Init(BattleCardButton butInfo)
    {
        CachedButton = butInfo;

        if (CachedButton == null)
        {
            return;
        }

        // The quantity is read again on each activation and only decides the amount displayed
        // after a use.
        remainingItems = CachedButton.GetPowerupQuantity();
        SetAmount(remainingItems);

		int level = CardManager.GetPlayerCardLevel(butInfo.GetCardName());
        CardData data = CardManager.GetCardDataWithName(butInfo.GetCardName());
		m_CoolDownTime = data.GetCooldown(level);

    }

    public override void OnActivate()
    {
        if (ReplayManager.Instance.IsReplaying())
        {
            return;
        }
        if (RaidManager.Instance.ConditionToSimulateDestroy(false))
        {
            return;
        }

		// We get the power type range and force it here, because the battle buttons could be
		// using an outdated range from the catalogue.
		m_Range = UnitManager.Instance.GetUnitConsumableRange(powerupType);

        if (TouchManager.Instance!=null)
        {

            // Only one item may be active at a time, so activation is ignored while this or
            // another item holds ActiveItem.
            if(!IsActive && Item.ActiveItem == null)
            {
                remainingItems = CachedButton.GetPowerupQuantity();

                string message = Language.Get("USE_CONSUMABLE", "Sheet1");
                GUIManager.Instance.ShowImportantMessage(message);
                Activate();
			}		
		}
    }

    public override void OnDeactivate()
    {
        if (IsActive)
        {
            RaidManager.Instance.BulletTime(false);

            ActiveItem = null;
            IsActive = false;

            if (hasListener)
            {
                TouchManager.onRelease -= OnTouchReleased;
                hasListener = false;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Listeners and bullet time are cleaned up only when the item is destroyed while active,
        // and not while the application restarts.
        if (IsActive)
        {
            if (!GameManager.ApplicationIsRestarting)
            {
                UnregisterEvents();
            }
        }

        allItemInstances.Remove(this);
    }

    private void Activate()
    {
        ActiveItem = this;
        IsActive = true;

        if (!hasListener)
        {
            TouchManager.onRelease += OnTouchReleased;
            hasListener = true;
        }
    }

    public override void UnregisterEvents()
    {
        SetSelected(false);

        ActiveItem = null;
        IsActive = false;

        if (hasListener)
        {
            TouchManager.onRelease -= OnTouchReleased;
            hasListener = false;
        }

        if (RaidManager.Instance)
        {
            RaidManager.Instance.BulletTime(false);
        }
    }

    private void OnTouchReleased(GameObject go)
    {
        // Unity's overloaded null check catches a destroyed item whose handler is still
        // subscribed.
        if (this == null)
        {
            return;
        }

        if (ReplayManager.Instance.IsReplaying())
        {
            return;
        }

        if (RaidManager.Instance.ConditionToSimulateDestroy(false))
        {
            SetSelected(false); // Reset the visuals if raid is shown
            ActiveItem = null;
            IsActive = false;

            if (hasListener)
            {
                TouchManager.onRelease -= OnTouchReleased;
                hasListener = false;
            }

            if (CachedButton != null)
            {
                CachedButton.ResetStatus();
            }

            return;
        }

        // A release over the GUI neither uses nor cancels the item, so it stays armed for the next
        // release.
        if(TouchManager.Instance.TouchOnGUI)
        {
            return;
        }

        SquadManager.Instance.cancelTouch = true;

        // If we are on a touch device then we will have no reference plane and thus wont have a hit position
        if (referencePlane)
        {
            hitPos = referencePlane.transform.position;
        }
        else
        {
            hitPos = TouchManager.Instance.HitPointGround;
        }
        // Whichever source gave the point, it is snapped to the ground before the seagull check
        // and the action.
        ToolKit.DropToGround(ref hitPos);

        if (TouchManager.Instance != null && TouchManager.Instance.hitObject != null && TouchManager.Instance.hitObject.name.Contains("Seagull"))
        {
            SetSelected(false);
            ActiveItem = null;
            IsActive = false;

            if (hasListener)
            {
                TouchManager.onRelease -= OnTouchReleased;
                hasListener = false;
            }

            if (CachedButton != null)
            {
                CachedButton.ResetStatus();
            }

            return;
        }

        if (UnitManager.Instance != null)
        {
            UnitManager.Instance.ConsumableUsed(powerupType);
        }

        if (CachedButton != null)
        {
            CachedButton.OnCardDeployed(m_CoolDownTime);
        }

        // ActiveItem is cleared before ActualAction runs, and UnregisterEvents afterwards
        // deselects the item, clears IsActive and ends bullet time.
        ActiveItem = null;

        ActualAction(hitPos);
        ItemUsed();

        UnregisterEvents();

        if (ReplayManager.Instance.IsRecording())
        {
            if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD ||
                    GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
            {
                // Get Duration Value from Combat Cards that have duration value in their file
                float duration = UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(powerupType);
                ReplayManager.Instance.RecordEvent(new ConsumableEvent(powerupType, hitPos, duration));
            }
        }

        // remainingItems itself is not decremented: with 3 left the button shows 2, and with 1
        // left the item is disabled and shows 0.
        if (remainingItems <= 1)
        {
            SetEnabled(false, true);
        }

        SetAmount(remainingItems - 1);
    }

    public virtual void ActualAction(Vector3 hitPos)
    {

    }

    /// <summary>
    /// Shows a ring bar at a fixed world position for the given duration in ReferenceColor; the
    /// overload below follows a Transform instead.
    /// </summary>
    internal void CallDurationBar(Vector3 pos, Vector3 offset, float duration)
    {
        UnityEngine.GameObject go = GUIManager.Instance.AddRingBar();
        if (go != null)
        {
            ConsumableBar ConsBar = go.GetComponent<ConsumableBar>();
            if (ConsBar)
                ConsBar.StartBar(pos, offset, duration, ReferenceColor);
        }
    }

    internal void CallDurationBar(Transform target, Vector3 offset, float duration)
    {
        UnityEngine.GameObject go = GUIManager.Instance.AddRingBar();
        if (go != null)
        {
            ConsumableBar ConsBar = go.GetComponent<ConsumableBar>();
            if (ConsBar)
                ConsBar.StartBar(target, offset, duration, ReferenceColor);
        }
    }

    /// <summary>
    /// durationForReplay is set before ActualAction so the subclass can read the recorded duration
    /// during replay.
    /// </summary>
    public void ReplayAction(Vector3 position, float duration)
    {
        durationForReplay = duration;
        ActualAction(position);
    }
}
