/*
 * Drives the skull-priced instant-finish button in a building's radial menu. Each frame, Update
 * picks the first running timer for the building in a fixed priority order, and setPriceLblText
 * turns its time left into a skull cost shown on the label. A click runs InstantFinish, which
 * completes the matching job for construction, card healing or a raid and then closes the menu.
 * PlayFeedback and ReturnToSales tween the background sprite between its confirm and instafinish
 * images.
 */
using System;
using UnityEngine;
using System.Collections;

public class FinishConstruction : MonoBehaviour
{
	public GameObject backgroundImage;
	public Building _building;
	
	UILabel priceLbl;
	Vector3 sourceScale = Vector3.zero;
	/// <summary>
	/// Holds the cost last written to the label; the label is rewritten only when a new cost
	/// differs from it, which also keeps the free-price tween from being added every frame.
	/// </summary>
	int lastColeseumMemberCount = -715517;

	void Start()
	{
		UIPlaySound sfxSound = GetComponent<UIPlaySound>();
		if (sfxSound) sfxSound.audioClip = Instantiate(Resources.Load("SFX/instant_finish")) as AudioClip;

		// The price label is optional, and Update does nothing while it is missing.
		Transform priceTransform = transform.FindChild("PriceLbl");
		priceLbl = priceTransform != null ?	priceTransform.GetComponent<UILabel>() : null;
	}
	
	void OnClick()
	{
		InstantFinish();
	}
	
	void Update()
	{
		if (priceLbl && _building)
		{
			// Only the first matching branch sets the price, so a building that is being upgraded
			// shows its construction time even if it could also heal cards.
			if (_building.Upgrading) setPriceLblText(_building.GetConstructionTimeLeft(), true);
			else  if (_building.CanHealCards()) setPriceLblText(_building.Data.GetTotalQueueTimeLeft(false), false);
            else if (_building.Data != null && _building.Data.ActiveRaidMission != null) setPriceLblText(_building.Data.GetRaidTimeLeft(), false);
            else if (_building.buildingType == eBuildingType.LEADERS_LOUNGE && GameManager.Instance.IsMainTutorialCompleted()) setPriceLblText(LeaderManager.Instance.LeaderTimespanToRespawn(), false);
			else if (_building.buildingType == eBuildingType.MAD_ALCHEMIST && UnitManager.Instance.IsAnyConsumableBeingUpgraded()) setPriceLblText(UnitManager.Instance.GetConsumableUpgradeTimeLeft(), false);
			else if (_building.buildingType == eBuildingType.MAD_ALCHEMIST && UnitManager.Instance.IsAnyConsumableBeingBrewed()) setPriceLblText(UnitManager.Instance.GetBrewQueueTimeLeft(), false);
			else if (_building.buildingType == eBuildingType.BLACKSMITH && UnitManager.Instance.IsAnyUnitUpgrading()) setPriceLblText(UnitManager.Instance.GetLongestTimeLeftToCompleteUpgradeUpgrading(), false);
		}
	}
	
	void setPriceLblText(TimeSpan ts, bool constructionTime)
	{
		double minutes = ts.TotalMinutes;
		// Construction time uses the TIME_BUILDING conversion and every other timer uses TIME;
		// both take seconds, so 2.5 minutes becomes 150.
		bool valuesBorderedByCurve = constructionTime;
		
		NetworkManager nwm = NetworkManager.Instance;
		int skullsNecessary;
		if (valuesBorderedByCurve)
		{
			double seconds = minutes * 60;
			NetworkManager.ResourceToSkullsType type = NetworkManager.ResourceToSkullsType.TIME_BUILDING;
			// While any main tutorial is unfinished, the cost is forced to zero and shown as free.
			skullsNecessary = (TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo()) ? 0 : nwm.ResourceToSkulls(type, seconds);
		}
		else
		{
			double seconds = minutes * 60;
			NetworkManager.ResourceToSkullsType type = NetworkManager.ResourceToSkullsType.TIME;
			skullsNecessary = (TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo()) ? 0 : nwm.ResourceToSkulls(type, seconds);
		}
		
		// During the blacksmith tip tutorial, a level upgrade of SCOUNDRELL is also free.
		if (TutorialsManager.Instance && TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith && UnitManager.Instance.IsUpgrading(UnitTypes.SCOUNDRELL, UpgradeType.Level)) skullsNecessary = 0;
		
		if (skullsNecessary != lastColeseumMemberCount)
		{
			if (skullsNecessary < 1)
			{
				priceLbl.text = Language.Get("PRICE_LABEL_FREE");
				
				// Add big free label to zoom out and quickly back in
				TweenScale tween = priceLbl.cachedGameObject.AddComponent<TweenScale>();
				tween.from = new Vector3(1f, 1f, 1f);
				tween.to = new Vector3(1.25f, 1.25f, 1.25f);
				tween.duration = 1f;
				tween.style = UITweener.Style.PingPong;
				tween.method = UITweener.Method.EaseInOut;
				tween.ResetToBeginning();
				tween.enabled = true;
				tween.PlayForward();
			}
			else priceLbl.text = skullsNecessary.ToString();
			
			lastColeseumMemberCount = skullsNecessary;
		}
	}
	
	void InstantFinish()
	{
		// A parent is required because the radial menu is looked up on the grandparent at the end.
		if (!transform.parent) return;
		
		UIPlaySound sfxSound = GetComponent<UIPlaySound>();
		if (sfxSound) sfxSound.audioClip = Instantiate(Resources.Load("SFX/instant_finish")) as AudioClip;

		if (_building)
		{
			if (_building.Upgrading)
			{
				_building.InstantFinishUpgrade(false);
			}
			else if (_building.CanHealCards())
			{
				UnitManager.Instance.InstantHealCardsFrom(_building, "Radial menu");
			}
            else if (_building.Data != null && _building.Data.ActiveRaidMission != null)
            {
                _building.Data.InstantFinishRaidMission();
            }
		}

		if (backgroundImage)
		{
			UISprite spr = backgroundImage.GetComponent<UISprite>();
			if (spr)
			{
				spr.spriteName = "radial_instafinish_btn";
			}
				
		}
		RadialMenu menu = transform.parent.parent.GetComponent<RadialMenu>();
		if (menu) menu.Close();
	}
	
	IEnumerator PlayFeedback()
	{
		// Squeezes the background over 0.1 s, swaps in the confirm sprite, then scales back to
		// sourceScale.
		TweenScale.Begin(backgroundImage, 0.1f, new Vector3(0.1f, sourceScale.x, 1f));
		
		yield return new WaitForSeconds(0.1f);
		
		UISprite spr = backgroundImage.GetComponent<UISprite>();
		if (spr)
		{
			spr.spriteName = "radial_confirm_btn";
		}
		
		TweenScale.Begin(backgroundImage, 0.1f, sourceScale);
		
		StartCoroutine(ReturnToSales());
	}

	IEnumerator ReturnToSales()
	{
		// After two seconds the background fades out, takes back the instafinish sprite while
		// invisible, and fades in again.
		yield return new WaitForSeconds(2f);
		
		TweenAlpha.Begin(backgroundImage, 0.1f, 0f);
		
		yield return new WaitForSeconds(0.1f);
		
		UISprite spr = backgroundImage.GetComponent<UISprite>();
		if (spr)
		{
			spr.spriteName = "radial_instafinish_btn";
		}
		
		TweenAlpha.Begin(backgroundImage, 0.1f, 1f);
	}
}
