/*
 * Instant-finish button on a building's radial menu. Each frame Update prices the remaining time
 * in skulls through NetworkManager and writes that price to the child PriceLbl label, showing a
 * pulsing "free" text below 1. It checks upgrade, card healing, raid, leader respawn, consumable
 * upgrade or brewing, and unit upgrade in that order. A click finishes the upgrade, heal or raid,
 * resets the button sprite and closes the parent RadialMenu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConstructionBarFinish : MonoBehaviour {
	public GameObject backgroundImage;
	public Building _building;
	UILabel _label;
	/// <summary>
	/// Value that no real cost is expected to equal, so the first UpdateLabel call always writes
	/// the label.
	/// </summary>
	private int _cachedValue = -715517;
	/// <summary>
	/// Runs before Start, so outside the player's stronghold the button is switched off before its
	/// label or sound are set up.
	/// </summary>
	private void Awake(){
		// disable the instant button when on wild
		if(!GameManager.Instance.IsInPlayerStronghold())
			NGUITools.SetActive(gameObject,false);

	}
	void Start()
	{
		UIPlaySound uIPlaySound = GetComponent<UIPlaySound>();
		
		if (uIPlaySound) uIPlaySound.audioClip = Instantiate(Resources.Load("SFX/instant_finish")) as AudioClip;
		
		// Without a PriceLbl child _label stays null, and Update then never prices anything.
		Transform lblTransform = transform.FindChild("PriceLbl");
		_label = lblTransform != null ? lblTransform.GetComponent<UILabel>() : null;
	}

	void OnClick()
	{ 
		Instafinish();
	}
	
	/// <summary>
	/// Only the first matching case is priced, so a building that is upgrading shows the upgrade
	/// price even if it could also heal.
	/// </summary>
	void Update()
	{
		if(_label != null && _building != null)
		{
			if(_building.Upgrading)
			{
				// Only this case passes true, which selects the TIME_BUILDING conversion rate
				// instead of TIME.
				int cost = CalculateInstafinishCost(_building.GetConstructionTimeLeft(),true);
				UpdateLabel(cost);
			}
			else if(_building.CanHealCards())
			{
				int cost = CalculateInstafinishCost(_building.Data.GetTotalQueueTimeLeft(false),false);
				UpdateLabel(cost);	
			}

            else if (_building.Data != null && _building.Data.ActiveRaidMission != null)
            {
                int cost = CalculateInstafinishCost(_building.Data.GetRaidTimeLeft(), false);
                UpdateLabel(cost);	
            }

            else if (_building.buildingType == eBuildingType.LEADERS_LOUNGE && !GameManager.Instance.IsInEnemyStronghold())
            {
                int cost = CalculateInstafinishCost(LeaderManager.Instance.LeaderTimespanToRespawn(), false);
                UpdateLabel(cost);
            }
			else if (_building.buildingType == eBuildingType.MAD_ALCHEMIST && UnitManager.Instance.IsAnyConsumableBeingUpgraded())
			{
				int cost = CalculateInstafinishCost(UnitManager.Instance.GetConsumableUpgradeTimeLeft(),false);
				UpdateLabel(cost);
			}
			else if (_building.buildingType == eBuildingType.MAD_ALCHEMIST && UnitManager.Instance.IsAnyConsumableBeingBrewed())
			{
				int cost = CalculateInstafinishCost(UnitManager.Instance.GetBrewQueueTimeLeft(),false);
				UpdateLabel(cost);
			}

            else if (_building.buildingType == eBuildingType.BLACKSMITH && UnitManager.Instance.IsAnyUnitUpgrading())
			{
				int cost = CalculateInstafinishCost(UnitManager.Instance.GetLongestTimeLeftToCompleteUpgradeUpgrading(),false);
				UpdateLabel(cost);
			}

		}
	}

	int CalculateInstafinishCost(System.TimeSpan timeLeft, bool isConstruction)
	{
		NetworkManager.ResourceToSkullsType type = isConstruction ? NetworkManager.ResourceToSkullsType.TIME_BUILDING : NetworkManager.ResourceToSkullsType.TIME;
		// TotalMinutes times 60 gives total seconds, for example 2.5 minutes becomes 150.
		return NetworkManager.Instance.ResourceToSkulls(type, timeLeft.TotalMinutes * 60d);
	}

	void UpdateLabel (int cost){
		// The label is rewritten only when the price changes, so the tween below is added once per
		// change to a price under 1, not every frame.
		if(cost != _cachedValue){ // update the cached value and if it has changed then update the label
			if(cost < 1){
				_label.text = Language.Get("PRICE_LABEL_FREE", "Text");
				// Makes the "free" label pulse between scale 1 and 1.25 back and forth every
				// second.
				TweenScale previewIcon = ((UIRect)_label).cachedGameObject.AddComponent<TweenScale>();
				previewIcon.from = new Vector3(1.0f, 1.0f, 1.0f);
				previewIcon.to = new Vector3(1.25f, 1.25f, 1.25f);
				previewIcon.duration = 1.0f;
				previewIcon.style = UITweener.Style.PingPong;
				previewIcon.method = UITweener.Method.BounceOut;
				previewIcon.ResetToBeginning();
				previewIcon.enabled = true;
				previewIcon.PlayForward();
			}
			else{
				_label.text = cost.ToString();
			}
			_cachedValue = cost;
		}
	}
	
	/// <summary>
	/// Handles only the upgrade, heal and raid cases. For the other cases that Update prices, a
	/// click just resets the sprite and closes the menu.
	/// </summary>
	void Instafinish()
	{
		// The radial menu is looked up through parent.parent further down, so this stops early
		// when the button has no parent.
		if(transform.parent == null)
			return;
		
		UIPlaySound uIPlaySound = GetComponent<UIPlaySound>();
		
		// Loads the clip again on each click, as Start also does.
		if (uIPlaySound) uIPlaySound.audioClip = Instantiate(Resources.Load("SFX/instant_finish")) as AudioClip;
		
		if (_building != null)
		{
			if (_building.Upgrading)
			{
				_building.InstantFinishUpgrade(false);
			}
			else if (_building.CanHealCards())
			{
				UnitManager.Instance.InstantHealCardsFrom(_building, "HUD button", true);
			}

            else if (_building.Data != null && _building.Data.ActiveRaidMission != null)
            {
                _building.Data.InstantFinishRaidMission();
            }
		}

        UISprite sprite;
        if (backgroundImage)
        {
            sprite = backgroundImage.GetComponent<UISprite>();
            if (sprite)
                sprite.spriteName = "radial_instafinish_btn";
        }

		RadialMenu radial = transform.parent.parent.GetComponent<RadialMenu>();
		if (radial)
		{
			radial.Close();
		}
	}

    IEnumerator ChangeButtonSpriteBack()
    {
        yield return new WaitForSeconds(2f);
        TweenAlpha.Begin(backgroundImage, 0.1f, 0f);
        yield return new WaitForSeconds(.1f);
        UISprite sprite = backgroundImage.GetComponent<UISprite>();
        if (sprite)
            sprite.spriteName = "radial_instafinish_btn";

        TweenAlpha.Begin(backgroundImage, 0.1f, 1f);
    }

    /// <summary>
    /// Fades the background out, switches it to the confirm sprite and fades it back in. It then
    /// starts ChangeButtonSpriteBack, which waits 2 seconds and swaps in the instafinish sprite the
    /// same way.
    /// </summary>
    IEnumerator ShowConfirmButtonCoroutine()
    {
        yield return new WaitForSeconds(.1f);
        TweenAlpha.Begin(backgroundImage, 0.1f, 0f);
        yield return new WaitForSeconds(.1f);
        UISprite sprite = backgroundImage.GetComponent<UISprite>();
        if (sprite)
            sprite.spriteName = "radial_confirm_btn";

        TweenAlpha.Begin(backgroundImage, 0.1f, 1f);

        StartCoroutine(ChangeButtonSpriteBack());

    }
}
