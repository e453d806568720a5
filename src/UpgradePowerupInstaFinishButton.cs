/*
 * A two-click button that instantly finishes consumable upgrades. The first click sets _confirming
 * and shows the confirm label. The second click resets it and calls
 * InstantFinishConsumableUpgrades. Losing selection also resets it. Each step swaps the
 * UIPlaySound clip: instant-finish while confirming, popup otherwise.
 */
using UnityEngine;

public class UpgradePowerupInstaFinishButton : UIButton {

	private UILabel buttonLabel;
	
	private bool _confirming = false;

	private void Awake()
	{

		buttonLabel = GetComponentInChildren<UILabel>();
		if(buttonLabel != null)
		{
			buttonLabel.text = Language.Get("UI_FINISH", "Text");
		}

		UIPlaySound playSound = GetComponent<UIPlaySound>();
		if( playSound != null )
		{
			playSound.audioClip = Instantiate( Resources.Load("SFX/popup_window_01") ) as AudioClip;
		}
	}

	protected void OnSelect( bool value )
	{
		// Deselecting cancels a pending confirmation, so a later click starts over from the first
		// step.
		if( value == false )
		{
			ResetConfirmation();
		}
	}

	protected override void OnClick ()
	{
		if( !_confirming )
		{
			ConfirmationStarted();
			_confirming = true;

			UIPlaySound playSound = GetComponent<UIPlaySound>();
			if( playSound != null )
			{
				playSound.audioClip = Instantiate( Resources.Load("SFX/instant_finish") ) as AudioClip;
			}
		}
		else
		{
			ResetConfirmation();

			UnitManager.Instance.InstantFinishConsumableUpgrades();

			UIPlaySound playSound = GetComponent<UIPlaySound>();
			if( playSound != null )
			{
				playSound.audioClip = Instantiate( Resources.Load("SFX/popup_window_01") ) as AudioClip;
			}
		}
	}

	public void ResetConfirmation()
	{
		_confirming = false;
		if(buttonLabel != null)
		{
			buttonLabel.text = Language.Get("UI_FINISH", "Text");
		}
	}

	private void ConfirmationStarted()
	{
		if(buttonLabel != null)
		{
			buttonLabel.text = Language.Get("UI_CONFIRM", "Text");
		}
	}
}
