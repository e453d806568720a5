/*
 * Drives one card shown during chest opening through a small state machine. Update watches the
 * Animator: after a pop-in reaches the idle animation, it plays the sounds and particles for the
 * card's rarity and counts the new copies into the level bar. After a pop-out finishes, it
 * deactivates the object. Callers must set the card's name, rarity and amount before PopIn,
 * because PopIn and the count-up read these fields.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;

public partial class ChestOpeningCard : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance and cleared before each use.
	/// </summary>
	static StringBuilder SB = new StringBuilder();

	public UISprite _cardIcon;
	public UISprite _cardFrame;
	public UILabel _cardAmount;

	public UILabel _cardLevelAmount;
	public UIProgressBar _cardLevelBar;
	public UISprite _cardLevelUpArrow;
	public CardParticles _cardParticles;

	public UISprite _cardLevelBarBorder;

	/// <summary>
	/// The bar and arrow use this colour while the count is below the next-level requirement.
	/// </summary>
	[ColorUsage(true)]
	public Color32 shortAmountColor= new Color32(76,126,133, 255);
	[ColorUsage(true)]
	public Color32 fullAmountColor = new Color32(69, 220, 4, 255);

	public Animator _animator;
	public TweenScale _tweenScaler;

	CardState currentState;

	eCardRarity currentRarity;
	eCardName currentName;
	int currentAmount;

	public event Action OnDisabled;

	void Update()
	{
		if (currentState == CardState.POPPING_IN)
		{
			// The per-card work starts only once the pop-in animation has settled into the idle
			// state.
			if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Chest_Opening_Card_Idle"))
			{
				
				if (currentState != CardState.LEVELING_UP)
					StartCoroutine(LevelUp(currentRarity));

				// Moving to IDLE keeps this block from running again on later frames.
				currentState = CardState.IDLE;

                //Do we have the particles in this prefab?
                if (_cardParticles != null)
                {
                    _cardParticles.UpdateParticles(this.transform, currentRarity);
                }

                StartCoroutine(AmountDown());
            }
		}
		else if (currentState == CardState.POPPING_OUT)
		{
			var state = _animator.GetCurrentAnimatorStateInfo(0);
			// Waits until the pop-out clip has fully played and left the idle state before hiding
			// the card.
			if (!_animator.IsInTransition(0) && !state.IsName("Chest_Opening_Card_Idle") && state.normalizedTime >= 1f)
			{
				currentState = CardState.DISABLED_STATE;
                NGUITools.SetActive(this.gameObject, false);
			}
		}
	}

	void OnDisable()
	{
		currentState = CardState.DISABLED_STATE;

		// Lets an owner know the card has gone, whether by pop-out or by outside deactivation.
		if (OnDisabled != null) { OnDisabled(); }
	}

	IEnumerator LevelUp(eCardRarity cardRarity)
	{
		// A rarity without a case leaves this empty, so only the generic sound plays.
		string cardLevelVoiceClip = string.Empty;
        switch (cardRarity)
        {
            case eCardRarity.COMMON:
                cardLevelVoiceClip = "voice_common";
                break;

            case eCardRarity.UNCOMMON:
                cardLevelVoiceClip = "voice_uncommon";
                break;

            case eCardRarity.RARE:
                cardLevelVoiceClip = "voice_rare";
                break;

            case eCardRarity.EPIC:
                cardLevelVoiceClip = "voice_epic";
                break;

            case eCardRarity.LEGENDARY:
                cardLevelVoiceClip = "voice_legendary";
                break;

            default:
                break;
        }

        if (AudioManager.sharedInstance)
            AudioManager.sharedInstance.PlaySound("gold_boost");

        // Gap between the generic sound and the rarity voice line.
        yield return new WaitForSeconds(0.5f);
        
        if (AudioManager.sharedInstance && cardLevelVoiceClip != string.Empty)
            AudioManager.sharedInstance.PlaySound(cardLevelVoiceClip);
	}

	public void PopIn()
	{
		if (currentState != CardState.POPPING_IN)
		{
			NGUITools.SetActive(this.gameObject, true);
            currentState = CardState.POPPING_IN;

            if (AudioManager.sharedInstance)
            {
                AudioManager.sharedInstance.PlaySound("chat_menu_button");
            }

            // The bar starts from the player's owned count against the next-level requirement,
            // before the new copies are added.
            var currentLevel = CardManager.GetPlayerCardAmount(currentName);

            var upgradeExp = CardManager.GetNextLevelAmountRequirement(currentName);
			
			SetCardLevel(currentLevel, upgradeExp);
		}
	}

	public void PopOut()
	{
		if (currentState != CardState.POPPING_OUT)
		{
			currentState = CardState.POPPING_OUT;
			if (_animator)
			{
				_animator.SetTrigger("PopOut");
			}
            if (_cardParticles != null)
            {
                _cardParticles.HideAllParticles();
            }
		}
	}

	public void SetCardAmount(int amount)
	{
		currentAmount = amount;
		if (_cardAmount)
		{
			SB.Length = 0;
			// An amount of zero or less leaves the label empty; 3 shows as "x 3".
			if (currentAmount > 0) { SB.Append("x ").AppendNumber(currentAmount); }
			_cardAmount.text = SB.ToString();
		}
	}

	public void SetCardName(eCardName cardName)
	{
		currentName = cardName;

		var iconString = CardManager.GetCardSprite(cardName);

		if (string.IsNullOrEmpty(iconString)) { return; }
		if (!_cardIcon) { return; }
		_cardIcon.spriteName = iconString;
	}

	public void SetCardRarity(eCardRarity rarity)
	{
		currentRarity = rarity;
		if (_cardFrame != null)
		{
			_cardFrame.spriteName = CardManager.GetCardBackground(currentRarity);
		}

        if(_cardLevelBarBorder != null)
        {
            _cardLevelBarBorder.spriteName = CardManager.GetCardProgressBarBackground(currentRarity);
        }

	}

	void SetCardLevel(int level, int exp)
	{
		SB.Length = 0;
		SB.AppendNumber(level).Append('/').AppendNumber(exp);
		if (_cardLevelAmount)
		{
            _cardLevelAmount.text = SB.ToString();
		}

		// For example, 8 owned of 10 gives 0.8 with the short colour and the arrow hidden, while
		// 10 of 10 gives 1.0 with the full colour and the arrow pulsing. In float division a zero
		// requirement gives infinity when the level is positive and NaN when it is zero.
		var progress = (float)level / (float)exp;
		var cardMaxLevelReached = progress >= 1f;
		if (_cardLevelBar)
		{
			
			if (_cardLevelBar.foregroundWidget)
			{
				_cardLevelBar.foregroundWidget.color = cardMaxLevelReached ? fullAmountColor : shortAmountColor;
			}
			_cardLevelBar.value = progress; 
		}

		if(_cardLevelUpArrow)
		{ 
			
			_cardLevelUpArrow.color = cardMaxLevelReached ? fullAmountColor : shortAmountColor;
            if (cardMaxLevelReached)
            {
                NGUITools.SetActive(_cardLevelUpArrow.gameObject, true, true);

                // The pulsing tween is created the first time the maximum is reached, then reused.
                if (_tweenScaler == null)
                {
                    _tweenScaler = TweenScale.Begin(_cardLevelUpArrow.cachedGameObject, 0.5f, new Vector3(1.2f, 1.2f, 1.2f));
                    _tweenScaler.ignoreTimeScale = true;
                    _tweenScaler.style = UITweener.Style.PingPong;
                    _tweenScaler.method = UITweener.Method.EaseOut;
                }

                if (_tweenScaler && !_tweenScaler.enabled)
                    _tweenScaler.PlayForward();
            }
            else
            {
                NGUITools.SetActive(_cardLevelUpArrow.gameObject, false, true);

                if (_tweenScaler)
                {
                    // Resetting puts the arrow back at its start scale for the next time it is
                    // shown.
                    _tweenScaler.ResetToBeginning();
                    _tweenScaler.enabled = false;
                }
            }
		}
	}

	
	IEnumerator AmountDown()
	{
		var num = CardManager.GetPlayerCardAmount(currentName);
		var max = CardManager.GetNextLevelAmountRequirement(currentName);


		yield return Yielders.Get(0.2f);

		// This changes only the display. For example, 4 of 10 owned with 3 new copies shows 5/10,
		// 6/10 and 7/10, one step every 0.1 seconds.
		while (currentAmount > 0)
		{
			num += 1;
			this.currentAmount -= 1;
			SetCardLevel(num, max);
			yield return Yielders.Get(0.1f);
		}
	}
}
