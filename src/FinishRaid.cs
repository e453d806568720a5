/*
 * Implements a two-tap retreat button for a raid. The first tap, or Android back, turns it into a
 * confirm button and subscribes CheckForCancel to TouchManager.onRelease, so any release off the
 * button reverts it through Initialize. The second tap retreats the squad, records a replay event
 * and ends the raid. expectingFinish marks both the pending confirmation and the live
 * subscription, so each path that clears it unsubscribes first.
 */
using UnityEngine;

public class FinishRaid : MonoBehaviour 
{
	public GameObject RetreatLabel;
	public BoxCollider _boxCollider;
	
	private bool expectingFinish = false;
	private UILabel labelComponent;
	private UISprite spriteComponent;
	
	void Awake()
	{
		if (_boxCollider == null) _boxCollider = GetComponent<BoxCollider>();
		labelComponent = GetComponentInChildren<UILabel>();
		spriteComponent = GetComponentInChildren<UISprite>();
	}

	void OnEnable()
	{
		Initialize();
		
		// The button is hidden and unclickable while any main tutorial remains.
		if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			if (_boxCollider) _boxCollider.enabled = false;
			if (spriteComponent) NGUITools.SetActive(spriteComponent.cachedGameObject, false);
			if (labelComponent) NGUITools.SetActive(labelComponent.cachedGameObject, false);
		}
		else
		{
			if (_boxCollider) _boxCollider.enabled = true;
			if (spriteComponent) NGUITools.SetActive(spriteComponent.cachedGameObject, true);
			if (labelComponent) NGUITools.SetActive(labelComponent.cachedGameObject, true);
		}

		if (RetreatLabel != null) NGUITools.SetActive(RetreatLabel, false);
		if (labelComponent) labelComponent.color = Color.white;
		if (spriteComponent) spriteComponent.color = Color.white;
	}

	void OnDisable()
	{
		if (expectingFinish)
		{		
			TouchManager.onRelease -= CheckForCancel;
		}
		expectingFinish = false;
	}
	
	public void OnClick()
	{		
		TutorialsManager.Tutorial currentTutorial = TutorialsManager.Instance.GetCurrentRunningTutorial();
		// Taps are ignored during these two consumable tutorials.
		if (currentTutorial == TutorialsManager.Tutorial.BombardmentConsumable || 
		    currentTutorial == TutorialsManager.Tutorial.Sea4Consumable)
		    return;
		
		if (!expectingFinish)
		{
			ConfirmRetreat();
		}
		else
		{
			expectingFinish = false;
			OnConfirm();
			
			if (_boxCollider != null) _boxCollider.enabled = false;
			if (labelComponent) labelComponent.color = Color.gray;
			if (spriteComponent) spriteComponent.color = Color.gray;
		}
	}
	
	void OnConfirm()
	{
		if (_boxCollider != null) _boxCollider.enabled = false;
		
		if (RetreatLabel != null) NGUITools.SetActive(RetreatLabel, true);

		HUDElement.ShowElement(eHUDElement.RETREAT_LABEL, true);
		
		if (TutorialsManager.Instance != null)
		{
			// During main tutorials the retreat label is shown, but no retreat or raid end
			// happens.
			if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			{
				return;
			}
		}
		
		if (SquadManager.Instance)
		{
			SquadManager.Instance.Retreat();
		}
		
		if (ReplayManager.Instance.NewRecordingExists())
		{
			ReplayManager.Instance.RecordEvent(new RetreatEvent());
		}
		
		if (RaidManager.Instance)
		{
			RaidManager.Instance.EndRaid(true);
		}
	}

	
	/// <summary>
	/// Back either cancels a pending confirmation or starts one; it never confirms.
	/// </summary>
	public void AndroidBack()
	{
		if (expectingFinish)
		{
			Initialize();
		}
		else
		{
			ConfirmRetreat();
		}
	}
	
	void Initialize()
	{
		if (expectingFinish)
		{
			TouchManager.onRelease -= CheckForCancel;
		}
		expectingFinish = false;
		
		if (labelComponent)
		{
			labelComponent.text = Language.Get("COMBAT_RETREAT", "Sheet1");
		}
		
		if (spriteComponent)
		{
			spriteComponent.spriteName = "upgrade_button_red";
		}
	}
	
	void ConfirmRetreat()
	{
		if (!expectingFinish)
		{
			expectingFinish = true;
			
			if (labelComponent)
			{
				labelComponent.text = Language.Get("UI_CONFIRM", "Text");
			}
			
			if (spriteComponent)
			{
				spriteComponent.spriteName = "upgrade_button";
			}
			
			TouchManager.onRelease += CheckForCancel;
		}
	}
	
	public void CheckForCancel(GameObject obj)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// release arriving after destruction is ignored.
		if (this == null) return;
		
		// A release on this button itself does not cancel the pending confirmation.
		if (UICamera.lastHit.collider && UICamera.lastHit.collider.gameObject == gameObject)
		{
			return;
		}
		
		Initialize();
		
	}
}
