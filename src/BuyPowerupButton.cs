/*
 * A brew button for one powerup inside a BuyPowerupPanel, which supplies the powerup type. It
 * listens to UnitManager's static brew and upgrade events and regrays and enables or disables
 * itself whenever a consumable starts or finishes; OnDestroy unsubscribes. A click either forwards
 * to the panel's UpgradeButtonPressed or, while an upgrade runs, opens the finish-upgrade dialog,
 * which the finish handlers close once nothing is left in progress.
 */
using UnityEngine;



public class BuyPowerupButton : UIButton
{
	private BuyPowerupPanel parentPanel;
	private UILabel    _ButtonLabel;
	private UseSkullsDialog _skullsDialog;
	
	public UISprite		ButtonSlicedSprite;
	
	
	void Awake()
	{
		Transform trans = this.transform;

		// set powerup type
		if ( trans.parent != null )
		{
			// self: button normal state, parent: button pressed state, parentparent: button UiPanel
			if ( trans.parent.parent != null )
				this.parentPanel = trans.parent.parent.gameObject.GetComponent<BuyPowerupPanel>();
		}
		
		_ButtonLabel = this.GetComponentInChildren<UILabel>();
        if (_ButtonLabel != null)
        {
            _ButtonLabel.text = Language.Get("UI_BREW", "Text");
        }

		UnitManager.onConsumableBrewStarted += onConsumableBrewStarted;
        UnitManager.onConsumableBrewFinished += onConsumableBrewFinished;
        // Upgrade start reuses the brew-start handler, since both only refresh availability.
        UnitManager.onConsumableUpgradeStarted += onConsumableBrewStarted;
        UnitManager.onConsumableUpgradeFinished += onConsumableUpgradeFinished;
	}
	
	/// <summary>
	/// Relies on parentPanel from Awake; copies its powerup type into the tutorial descriptor, then
	/// sets the initial gray or enabled state.
	/// </summary>
	public void Init() {
		TutorialElement tutorialElement = this.GetComponent<TutorialElement>();
        if ( tutorialElement != null )
		{
        	if ( this.parentPanel != null )
			{
				tutorialElement.descriptor.powerupType = parentPanel.powerupType;
			}
		}		
		
		updateButtonAvailability();
	}
	
	void OnDestroy()
	{
		// Static events hold references to these handlers, so removing all four stops callbacks
		// into a destroyed button.
		UnitManager.onConsumableBrewStarted -= onConsumableBrewStarted;
		UnitManager.onConsumableBrewFinished -= onConsumableBrewFinished;
        UnitManager.onConsumableUpgradeStarted -= onConsumableBrewStarted;
        UnitManager.onConsumableUpgradeFinished -= onConsumableUpgradeFinished;
	}
		
	#region Power Brewing Events
	
    void onConsumableBrewFinished(ConsumableQueueItem consumableItem)
    {
		// Closes the dialog opened by OnClick only once the last brew has finished.
		if(!UnitManager.Instance.IsAnyConsumableBeingBrewed() && _skullsDialog)
		{
			_skullsDialog.CloseClicked();
		}
		updateButtonAvailability();
    }
	
	void onConsumableUpgradeFinished(ConsumableQueueItem consumableItem)
    {
        if (!UnitManager.Instance.IsAnyConsumableBeingUpgraded() && _skullsDialog)
        {
            _skullsDialog.CloseClicked();
        }
        updateButtonAvailability();
    }

	void onConsumableBrewStarted(ConsumableQueueItem consumableItem)
	{
		updateButtonAvailability();
    }
	
	#endregion
	
	protected override void OnClick()
	{
		if (!parentPanel)
		{
			 return;
		}
		
		if(UnitManager.Instance.HasMaxAmountOfConsumable(parentPanel.powerupType) || !UnitManager.Instance.RequirementsMetForBrewing(parentPanel.powerupType))
		{
			return;
		}
		
		// While an upgrade is in progress, the finish-upgrade dialog is shown instead, and its
		// UseSkullsDialog is kept so the finish handlers can close it.
		if (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
        {
            UIPanel panel = GUIManager.Instance.ShowFinishConsumableUpgrade();
            if (panel)
            {
                _skullsDialog = panel.GetComponent<UseSkullsDialog>();
            }
			return;
        }
		

        if(parentPanel)
		{
			parentPanel.UpgradeButtonPressed();
		}
	}
	
	
	void updateButtonAvailability()
	{
		// if the max amount has been reached or not all requirements have been met,
		// gray out and disable the button
		if( this.ButtonSlicedSprite != null && this.parentPanel != null)
		{
			bool disableButton = false;
			
			// Same test as OnClick, so a grayed button also ignores clicks through its disabled
			// collider.
			if( UnitManager.Instance.HasMaxAmountOfConsumable(parentPanel.powerupType) || !UnitManager.Instance.RequirementsMetForBrewing(parentPanel.powerupType) )
				disableButton = true;
		
			// update visuals 
			if(disableButton)
			{	
				this.ButtonSlicedSprite.color = Color.grey;
			}
			else
			{
				this.ButtonSlicedSprite.color = Color.white;
			}
		
			// update interactability
			if(this.GetComponent<Collider>() != null)
			{ 
				this.GetComponent<Collider>().enabled = !disableButton;
			}
		}
	}
}
