/*
 * Shows the cards won from a chest one at a time and then grants them to the player. SetChest (or
 * Init) fills a queue with the chest's cards and sets up the counter and the chest animation. Each
 * button click runs NextCard, which opens the chest and then alternates two card slots while
 * taking cards off the queue. After the last card pops out, that slot's OnDisabled event runs
 * EndTransition, which adds the chest's card amounts to the player, raises onClose and destroys
 * the panel; OnDestroy then brings the HUD back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RewardPanel : MonoBehaviour {
    
    /// <summary>
    /// Set in OnEnable. OnDestroy clears it only while it still points at this panel, so closing an
    /// older panel does not wipe a newer panel's reference.
    /// </summary>
    public static RewardPanel instance;
    
    [Header("CardBase")]
    public ChestOpeningCard[] _cards;
	public UILabel _cardName;
	public UILabel _cardRarity;
    /// <summary>
    /// Cards not yet revealed. It drops by one for each revealed card and is shown on the chest
    /// counter.
    /// </summary>
    private int remainingCards = 0;
    /// <summary>
    /// False until the first click plays the Open trigger. That first click reveals a card without
    /// popping out an earlier one.
    /// </summary>
    private bool isOpened;
    private Chest.eChestType chestType;
	
	[Header("Chest")]
	public GameObject _spriteChest;
	public GameObject _chestCountObject;
	public UITexture _chestImage;
	public GameObject _chestObj;
	public UILabel _chestCardAmount;
	public Animator _chestAnimator;
    
    [Header("Interaction")]
    public UIButton _button;

    [Header("Text colors")]
    [ColorUsage(true)]
    public Color _commonColor;
    [ColorUsage(true)]
    public Color _rareColor;
    [ColorUsage(true)]
    public Color _epicColor;
    
    public bool showHudAfter = true;

    /// <summary>
    /// Cards waiting to be shown, in the order the chest lists them; 100 is only the starting
    /// capacity.
    /// </summary>
    Queue<CardBase> queueCards = new Queue<CardBase>(100);

    public System.Action onClose;
    
	/// <summary>
	/// Index into _cards that flips between 0 and 1, so one slot pops out while the other pops in;
	/// _cards needs at least two entries.
	/// </summary>
	private int currentcardIndex;
    
    private Chest chest;

    ChestOpeningCard GetCurrentCard()
    {
        return _cards[currentcardIndex];
    }


    /// <summary>
    /// Without a button it returns at once, leaving instance unset and the HUD visible. Otherwise
    /// it hides the chest, the labels and every card slot, hooks NextCard to clicks and hides the
    /// HUD until OnDestroy shows it again.
    /// </summary>
    void OnEnable () {

		if (!_button) {

			return;  
		}
		NGUITools.SetActive (_chestObj, false);

		instance = this;
	
		if (_cardName) {
			NGUITools.SetActive(_cardName.cachedGameObject, false);
		}

		if (_cardRarity) {
			NGUITools.SetActive(_cardRarity.cachedGameObject, false);
		}

		if (_chestImage) {
			NGUITools.SetActive(_chestImage.cachedGameObject, false);
		}
        
		for (int i = 0; i < _cards.Length; i++) {

			if (_cards[i]) {
				NGUITools.SetActive (_cards [i].gameObject, false);
			}
		}
        
		var cachedClickAction = new EventDelegate (NextCard);

		// The Contains check means enabling the panel again does not add NextCard a second time,
		// which would advance two cards per click.
		if (!_button.onClick.Contains (cachedClickAction)) {
			_button.onClick.Add (cachedClickAction);
        }
		GUIManager.Instance.HideHUD ();
    }

    void OnDestroy() {
        
        if (_button) {
            // Removes every click handler on the button, not only NextCard.
            _button.onClick.Clear ();
        }
        
        if(instance == this) {
            instance = null;
         
            if(showHudAfter) {
                if(GUIManager.Instance) {
                    GUIManager.Instance.ShowHUD();
                }
            }
        }
    }

	public void Init( Chest chest )
	{
		SetChest (chest);
	}

    /// <summary>
    /// Example with three cards: click 1 opens the chest and shows card A (counter 2), click 2
    /// shows B (1), click 3 shows C (0), and click 4 pops out C and waits for EndTransition.
    /// </summary>
    void NextCard()
    {
        if (queueCards == null)
        {
            return;
        }

        if (queueCards.Count <= 0)
        {
			if (_chestAnimator) {
				_chestAnimator.SetTrigger ("Tap");
			}
			GetCurrentCard ().PopOut ();
			NGUITools.SetActive (_chestCountObject, false);
            // The panel closes only after the last card has finished popping out and its slot
            // raises OnDisabled.
            GetCurrentCard().OnDisabled += EndTransition;
        }
        else
        {
           if (!isOpened)
            {
                if (_chestAnimator)
                {
                    _chestAnimator.SetTrigger("Open");
                }
                NGUITools.SetActive(_chestCountObject, true);
                isOpened = true;
            }
            else
            {
                if (_chestAnimator)
                {
                    _chestAnimator.SetTrigger("Tap");
                }
                GetCurrentCard().PopOut();
                // Flips 0 to 1 and 1 to 0, so the next card goes into the other slot.
                currentcardIndex = (currentcardIndex + 1) % 2;
            }
            remainingCards--;

            SetChestCardsAmount(remainingCards);

            SetCurrentCard(queueCards.Dequeue());
			GetCurrentCard ().PopIn ();
        }

    }

    void EndTransition()
    {
        if (chest != null) {

			foreach (var item in chest.cardAmounts) {

				CardManager.AddCardToPlayer (item.First, item.Second);
			}
			// Cleared so the card amounts are granted at most once, even if EndTransition runs
			// again.
			chest = null;
		}

        if(AudioManager.sharedInstance) {
            AudioManager.sharedInstance.PlaySound("general_close", true);
        }
			// Unhooked so a later disable of this slot does not run the close sequence again.
			GetCurrentCard ().OnDisabled -= EndTransition;


		if (onClose != null) {

			onClose ();
		}

        // Destroying the panel runs OnDestroy, which shows the HUD again when showHudAfter is set.
        Destroy (this.gameObject);
    }




	public void SetChest( Chest chest )
	{
		if (chest == null) {
			return;
		}

        this.chest = chest;
        // Drops any cards left from an earlier chest, so only this chest's cards are shown.
        this.queueCards.Clear();


		var cards = chest.GetCardBaseList();
		remainingCards = cards.Count;
        SetChestCardsAmount(remainingCards);

		// An empty chest closes the panel at once, with no animation, after granting whatever
		// cardAmounts holds.
		if (cards.Count == 0) {

			EndTransition ();
			return;
		}
		chestType = chest.ChestType;

		//set chest open animation
		if (_chestAnimator != null) {
            this._chestAnimator.SetInteger("Type", GetChestAnimationType(chestType));
        }


        for (int i = 0, imax = cards.Count; i < imax; i++) {
            var card = cards[i];
            if (card == null) {
                continue;
            }
            queueCards.Enqueue (card);
        }



	}

    /// <summary>
    /// Maps a chest type to the integer the animator's "Type" parameter expects; FREE and any type
    /// not listed both give 4.
    /// </summary>
    int GetChestAnimationType(Chest.eChestType type)
    {
        int idAnimation = 0;
        switch (type)
        {
            case Chest.eChestType.IRON:
                idAnimation = 1;
                break;
            case Chest.eChestType.SKULL:
                idAnimation = 5;
                break;
            case Chest.eChestType.GOLD:
                idAnimation = 2;
                break;
            case Chest.eChestType.RUBY:
                idAnimation = 3;
                break;
            case Chest.eChestType.FREE:
            default:
                idAnimation = 4;
                break;
        }

        return idAnimation;
    }

	public void SetChestCardsAmount( int amount )
	{
		if (!_chestCardAmount) {
			return;
		}

		// The "0" format writes a whole number, for example 12 as "12".
		this._chestCardAmount.text = amount.ToString("0");
	}

    /// <summary>
    /// A null card returns early and leaves the slot showing its previous contents.
    /// </summary>
    public void SetCurrentCard(CardBase cardBase)
    {
        if(cardBase == null)
        {
            return;
        }

        // The panel's own labels show the name and rarity, while the slot shows the amount, name
        // and rarity.
        SetCardName(cardBase.Name);

        GetCurrentCard().SetCardAmount(cardBase.Amount);        
        GetCurrentCard().SetCardName(cardBase.Name);
        GetCurrentCard().SetCardRarity(cardBase.Rarity);
    }
    
	public void SetCardName(eCardName cardName)
	{
		if (!_cardName) {
			return;
		}

		if (!NGUITools.GetActive (_cardName)) {
			NGUITools.SetActive (_cardName.cachedGameObject, true);
		}
		// The localisation key is "CARD_" plus the enum member name, looked up in the "Cards"
		// group.
		_cardName.text = Language.Get ("CARD_" + cardName.ToString (), "Cards");

		if (_cardRarity) {

			var cardData = CardManager.GetCardDataWithName (cardName);

			// The rarity label changes only when CardManager finds data for the name; otherwise it
			// keeps its old text and colour.
			if (cardData != null) {
				if (!NGUITools.GetActive (_cardRarity)) {
					NGUITools.SetActive (_cardRarity.cachedGameObject, true);
				}

				_cardRarity.text = Language.Get ("CARD_RARITY_" + cardData.Rarity.ToString (), "Cards");
				_cardRarity.color = CardManager.GetColorForRarity (cardData.Rarity);
			}
		}
	}
}
