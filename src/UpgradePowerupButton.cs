/*
 * Keeps a power-up panel's upgrade button in step with UnitManager's consumable queues. Awake
 * finds the BuyPowerupPanel two levels up and subscribes to the brew and upgrade events; OnDestroy
 * removes those handlers. Init and every event redraw through DoAppropriateDisplay, which greys
 * out the button and disables it. While any consumable is brewing, a click opens the finish-brew
 * dialog and keeps it, so the finished handlers can close it once its queue is empty. Otherwise a
 * click calls StartUpgrade or CancelUpgrade on the panel, depending on InConfirmUpgradeMode, and
 * swaps the label between confirm and upgrade.
 */
using UnityEngine;

/// <summary>
/// Two-step upgrade button for a power-up: the first click enters confirm mode on the parent panel,
/// and the second click leaves it and starts the upgrade.
/// </summary>
public class UpgradePowerupButton : UIButton 
{
	private BuyPowerupPanel consumablePanel;

	private UILabel buttonLabel;

	public UISprite ButtonSlicedSprite;

	private UseSkullsDialog popupDialog = null;

	private void Awake()
	{
		var trans = transform;
		if( trans.parent != null && trans.parent.parent != null )
		{
			// Without a panel at the grandparent, clicks and display updates do nothing.
			consumablePanel = trans.parent.parent.gameObject.GetComponent<BuyPowerupPanel>();
		}

		buttonLabel = GetComponentInChildren<UILabel>();
		if(buttonLabel != null)
		{
			buttonLabel.text = Language.Get("UI_UPGRADE", "Text");
		}

		UnitManager.onConsumableBrewStarted += HandleOnConsumableBrewStarted;
		UnitManager.onConsumableBrewFinished += HandleOnConsumableBrewFinished;
		// The upgrade start reuses the brew-start handler, since both only redraw.
		UnitManager.onConsumableUpgradeStarted += HandleOnConsumableBrewStarted;
		UnitManager.onConsumableUpgradeFinished += HandleOnConsumableBrewUpgradeFinished;
	}

	public void Init()
	{
		DoAppropriateDisplay();
	}

	private void OnDestroy()
	{
		UnitManager.onConsumableBrewStarted -= HandleOnConsumableBrewStarted;
		UnitManager.onConsumableBrewFinished -= HandleOnConsumableBrewFinished;
		UnitManager.onConsumableUpgradeStarted -= HandleOnConsumableBrewStarted;
		UnitManager.onConsumableUpgradeFinished -= HandleOnConsumableBrewUpgradeFinished;
	}

	void HandleOnConsumableBrewFinished (ConsumableQueueItem obj)
	{
		// The dialog closes only when no consumable at all is brewing, not just this one.
		if(!UnitManager.Instance.IsAnyConsumableBeingBrewed())
		{
			if(popupDialog != null)
				popupDialog.CloseClicked();
		}

		DoAppropriateDisplay();
	}
	
	void HandleOnConsumableBrewUpgradeFinished (ConsumableQueueItem obj)
	{
		// After an upgrade, the upgrade queue is checked rather than the brew queue.
		if(!UnitManager.Instance.IsAnyConsumableBeingUpgraded())
		{
			if(popupDialog != null)
			{
				popupDialog.CloseClicked();
			}
		}
		
		DoAppropriateDisplay();
	}

	void HandleOnConsumableBrewStarted (ConsumableQueueItem obj)
	{
		DoAppropriateDisplay();
	}

	protected override void OnClick ()
	{
		if(UnitManager.Instance.IsAnyConsumableBeingBrewed())
		{
			// Brewing blocks the upgrade path; the dialog from the returned panel is stored for
			// the finished handlers.
			UIPanel panel = GUIManager.Instance.ShowFinishConsumableBrew();
			if(panel != null)
				popupDialog = panel.GetComponent<UseSkullsDialog>();
			return;
		}

		if(consumablePanel != null)
		{
			if( consumablePanel.InConfirmUpgradeMode )
			{
				consumablePanel.CancelUpgrade();
				
				if(buttonLabel != null)
				{
					buttonLabel.text = Language.Get("UI_UPGRADE", "Text");
				}
			}
			else
			{
				consumablePanel.StartUpgrade();
				
				if(buttonLabel != null)
				{
					buttonLabel.text = Language.Get("UI_CONFIRM", "Text");
				}
			}
		}
	}
	
	private void DoAppropriateDisplay()
	{
		if(ButtonSlicedSprite != null && consumablePanel != null)
		{
			bool gray = false;
			
			// The button greys out if any upgrade is running, if this power-up is at max level, or
			// if its upgrade requirements are not met.
			if(UnitManager.Instance.IsAnyConsumableBeingUpgraded()
			   || UnitManager.Instance.ConsumableAtMaxLevel(consumablePanel.powerupType)
			   || !UnitManager.Instance.RequirementsMetForUpgrading(consumablePanel.powerupType))
			{
				gray = true;
			}
			
			if(gray)
			{
				ButtonSlicedSprite.color= Color.grey;
			}
			else
			{
				ButtonSlicedSprite.color = Color.white;
			}	

			// Turning the collider off stops clicks while the button is grey.
			if(GetComponent<Collider>())
				GetComponent<Collider>().enabled = !gray;
		}
	}
}
