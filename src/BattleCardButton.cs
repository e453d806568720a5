using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleCardButton : MonoBehaviour
{
	#region Touches
	[Header("Touches")]
	public static float shortTapDuration = 0.2f;
	public static float longTapDuration = 0.4f;
	public static float addTime = .05f;
	#endregion

	#region Button statuses
	public enum ButtonStatus
	{
		Idle = 0,		// not started
		Pressed,		// pressed, press-release = selected, drag starts dragging
		Held,			// pressed and held, released = deselected
		Dragging		// currently dragging card
	}
	#endregion

	#region Public attributes
	[Header("UIGraphics")]
	public UISprite cardImage;
	public UISprite background;
	[Tooltip("No longer used in RoG")]
	public UISprite highlight;
	public UISprite m_HPBarSpriteBG;	
	public UISprite m_HPBarSpriteFG;
	public UISprite m_HPBarSpriteFrame;
	public UISprite m_HPBarSquadColor;	
	public UISprite m_disabledOverlay;
	public GameObject graphicsContainer;
	public UIWidget usageAmount;
	public UISprite usageAmountSprite;
	public UILabel usageAmountLabel;
	public ButtonStatus status = ButtonStatus.Idle;

	[Header("Misc")]
	public BoxCollider buttonCollider;

	[HideInInspector] public BattleControl _parent = null;
	public SquadBuilderButton squadButton = null;
	[HideInInspector] public PlaceableItem itemButton = null;
	#endregion

	#region Button attributes
	protected PowerupType _powerupType;
	protected int _powerupQuantity = 0;

	protected int _level;					// level of the card
	protected CardData _cardData;			// TCData for this card, by level
	protected PlayerCard _playerCard;		// PlayerCard for this card
	protected eCardType _cardType = eCardType.NONE;
	protected internal eCardName _cardName;
	protected internal eCardRarity _cardRarity;

	internal bool isInitialized = false; // check to see if initialization is valid

	private bool wasSelectedOnPress = false; // if this was clicked - used to switch squads
	internal bool isDead = false; // whether this card was destroyed and needs removal.
	private bool isDeployed = false; // whether this card is a squad that was deployed.
	internal bool canActivate = true; // whether this card may be activated again.
	#endregion

	protected List <UnitTypes> _units = new List<UnitTypes>();

	internal PowerupType GetPowerupType ()
	{
		return _powerupType;
	}

	internal PlayerCard GetPlayerCard ()
	{
		return _playerCard;
	}

	internal List<UnitTypes> GetUnits ()
	{
		return _units;
	}

	internal eCardType GetCardType ()
	{
		return _cardType;
	}

	internal eCardName GetCardName ()
	{
		return _cardName;
	}

	internal eCardRarity GetCardRarity ()
	{
		return _cardRarity;
	}

	protected bool InitCard (eCardName cardName)
	{
		_cardName = cardName;

		// get card data for the card (base case)
		_cardData = CardManager.GetCardDataWithName(cardName);
		if (_cardData == null)
		{
			Debug.LogError("Failed BC init #3.1 " + _cardName);
			return false;
		}

		// get player data for the card to determine level
		_playerCard = CardManager.GetPlayerCardWithName(cardName);
		if (_playerCard == null)
		{
			Debug.LogError("Failed BC init #3.2 " + _cardName);
			return false;
		}

		// set internal card values.
		_level = _playerCard.Level;
		_cardType = _cardData.GetCardType();
		_cardRarity = _cardData.Rarity;

		if (_cardType == eCardType.NONE)
		{
			Debug.LogError("Failed BC init #3.3 " + _cardName);
			return false;
		}

		// consumable card setup
		if (_cardType == eCardType.POWERUP)
		{
			_powerupType = (_cardData as PowerupCardData).GetPowerup(_level);
			_powerupQuantity = (_cardData as PowerupCardData).GetAmount(_level);
			// LAST_ITEM is treated as "no power-up", and a quantity of 0 or less is rejected. This
			// means a power-up card always starts with at least one use.
			if (_powerupType == PowerupType.LAST_ITEM)
			{
				Debug.LogError("Failed BC init #3.4 " + _cardName);
				return false;
			}
			if (_powerupQuantity <= 0)
			{
				Debug.LogError("Failed BC init #3.5 " + _cardName);
				return false;
			}
		}

		// deployable units setups
		else
		{
			// setup for unit cards
			if (_cardType == eCardType.UNIT)
			{
				_units = (_cardData as UnitCardData).GetUnits(_level);
				if (_units.Count == 0)
				{
					Debug.LogError("Failed BC init #3.6 " + _cardName);
					return false;
				}
				foreach (UnitTypes ut in _units)
				{
					if (ut == UnitTypes.NONE)
					{
						Debug.LogError("Failed BC init #3.7 " + _cardName);
						return false;
					}
				}
			}

			// setup for leader cards
			else if (_cardType == eCardType.LEADER)
			{
				_units = new List <UnitTypes>();
				UnitTypes leadUnitType = (_cardData as LeaderCardData).GetLeaderType(_level);
				if (leadUnitType != UnitTypes.NONE)
				{
					_units.Add(leadUnitType);
				}
				if (_units.Count == 0)
				{
					Debug.LogError("Failed BC init #3.8 " + _cardName);
					return false;
				}
				// The leader check and the leader assignment below are skipped when there is no
				// LeaderManager.
				if (LeaderManager.Instance)
				{
					if (!LeaderManager.Instance.UnitIsLeader(_units [0]))
					{
						Debug.LogError("Failed BC init #3.9 " + _units [0] + " " + _cardName);
						return false;
					}
				}

				// The count check is always true here, because an empty list already returned false
				// above. When a LeaderManager exists, the card's leader unit becomes the battle's
				// leader as part of initializing the card.
				if (_units.Count > 0 && LeaderManager.Instance)
				{
					LeaderManager.Instance.Leader = _units [0];
				}
			}
		}
		return true;
	}

	void Awake()
	{
		if (squadButton == null)
		{
			squadButton = GetComponentInChildren <SquadBuilderButton>();
		}
		if (squadButton != null)
		{
			squadButton.m_CardButton = this;
		}
		if (itemButton == null)
		{
			itemButton = GetComponentInChildren <PlaceableItem>();
		}
		if (itemButton != null)
		{
			itemButton.CachedButton = this;
		}
	}

	internal void SetGraphicsActive (bool active)
	{
		if (graphicsContainer != null)
		{
			NGUITools.SetActive(graphicsContainer, active);
		}
	}

	void OnEnable()
	{
		TouchManager.onRelease += OnRelease;
	}

	void OnDisable()
	{
		TouchManager.onRelease -= OnRelease;
		StopAllCoroutines();
	}

	public void Init (eCardName cardName, BattleControl battleControl, int cardPos)
	{
		// Setup stops at the first failure, and _parent stays null. Every _parent call below is
		// guarded for that reason.
		isInitialized = InitCard(cardName);
		// This runs even when initialization fails, so the usage badge matches the quantity in
		// either case. A failed or non-power-up card has 0 and hides the badge.
		UpdateUsageAmount();
		if (!isInitialized)
		{
			return;
		}

		_parent = battleControl;

		if (m_HPBarSpriteFG != null)
			NGUITools.SetActive(m_HPBarSpriteFG.gameObject, false);

		if (m_HPBarSpriteBG != null)
			NGUITools.SetActive(m_HPBarSpriteBG.gameObject, false);

		if (m_HPBarSpriteFrame != null)
			NGUITools.SetActive(m_HPBarSpriteFrame.gameObject, false);

		if (m_HPBarSquadColor != null)
			NGUITools.SetActive(m_HPBarSquadColor.gameObject, false);

		cardImage.spriteName = CardManager.GetCardSprite(_cardName);

		background.spriteName = CardManager.GetCardBackground(_cardRarity);
	}

	#region Consumables
	internal void UpdateUsageAmount ()
	{
		if (this.usageAmount)
		{
			NGUITools.SetActive(this.usageAmount.cachedGameObject, this._powerupQuantity > 0);
		}

		if (this.usageAmountSprite && !NGUITools.GetActive(this.usageAmountSprite))
		{
			NGUITools.SetActive(this.usageAmountSprite.cachedGameObject, true);
		}

		if (this.usageAmountLabel)
		{
			this.usageAmountLabel.text = this._powerupQuantity.ToString();
		}
	}

	/// <summary>
	/// Consumables have a non-zero quantity.
	/// </summary>
	internal int GetPowerupQuantity ()
	{
		return _powerupQuantity;
	}

	protected void UseConsumable ()
	{
		if (itemButton == null)
		{
			return;
		}
		_powerupQuantity--;
		string cardName = _cardName.ToString();
		string type = PirateEventCreator.CardAction.DEPLOYED.ToString();
		string subType = "GROUND";
		PirateEventCreator.CardDeployment(cardName, type, subType);
		UpdateUsageAmount();
		if (_playerCard != null)
		{
			_playerCard.AddDamage(itemButton.powerupType, 1, true);
		}
		Deselect();
	}

	/// <summary>
	/// Called when the button is dead - no longer usable.
	/// </summary>
	internal void MarkDead ()
	{
		// isDead guards against repeat calls, so this body runs at most once per card.
		if (!isDead)
		{
			isDead = true;

			// remove from managers
			if (_parent != null)
			{
				if (_parent.IsSelectedCardButton(this))
				{
					_parent.SelectSquadCardButton(this);
				}
			}

			if (graphicsContainer != null)
			{
				NGUITools.SetActive(graphicsContainer, false);
			}

			// disable from touch manager - disables squads
			if (buttonCollider != null)
			{
				buttonCollider.enabled = false;
			}

			// item broadcasts differently than units.
			if (itemButton != null)
			{
				// don't let the item button disable itself.
				this.isDeployed = true;
			}

			// if leader, cancel the cooldown buff bonus.
			if (_cardType == eCardType.LEADER && CardBuffControl.instance)
			{
				CardBuffControl.instance.ResetBuffs();
			}
		}
	}
	#endregion consumables

	#region OPERATION
	/// <summary>
	/// This is a global release from TouchManager, not this button's own event. It clears the
	/// shared drag flag even when the finger is lifted over a different object.
	/// </summary>
	private void OnRelease (GameObject v)
	{
		if (status == ButtonStatus.Dragging)
		{
			// if dragging - release globally
			BattleControl.m_dragging = false;
		}
	}

	/// <summary>
	/// A tap on a card that was already selected when pressed clears the selection. Selecting
	/// happens on press, not on click.
	/// </summary>
	private void OnClick ()
	{
		if (wasSelectedOnPress)
		{
			Deselect();
			wasSelectedOnPress = false;
		}
	}

	private void OnPress (bool press)
	{
		if (isDead)
		{
			// button is dead, do not process.
			return;
		}
		// benign disable camera
		if (press)
		{
			if (RtsCamera.instance)
			{
				RtsCamera.instance.Freeze = true;
			}
		}

		// While dragging, presses are ignored so that a second touch cannot change the status
		// mid-drag.
		if (status == ButtonStatus.Dragging)
		{
			return;
		}

		// During these tutorials the card cannot be selected by touch. Any press resets it and
		// switches off its squad or item input.
		if (TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.Sea4Consumable ||
		    TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.BombardmentConsumable)
		{
			ResetStatus();
			// disable input from other sources

			if (squadButton != null)
			{
				squadButton.Deactivate();
			}

			if (itemButton != null)
			{
				Deactivate();
			}
		}
		else if (press)
		{
			switch (status)
			{
			default:
				{
					break;
				}
			case ButtonStatus.Idle:
				{
					status = ButtonStatus.Pressed;
					// already selected - clicking deselects this card
					if (_parent && _parent.IsSelectedCardButton(this))
					{
						wasSelectedOnPress = true;
					}
					else if (isDeployed)
					{
						// immediately select the deployed squad.
						SelectCard();
						ResetStatus();
					}
					else
					{
						if (_parent != null)
						{
							_parent.SquadSelectedHandler(this);
						}
						Activate();
						// Status goes straight back to Idle after activation, so Pressed only
						// lasts for the length of this call.
						ResetStatus();
					}
					break;
				}
			}
		}
		else if (status == ButtonStatus.Held) // release from held state
		{
			ResetStatus();
		}
	}

	private void SelectCard ()
	{
		if (squadButton)
		{
			squadButton.SelectSquadByReleasingButton();
		}
		if (_parent)
		{
			_parent.SquadSelectedHandler(this);
		}
	}

	internal void Deselect ()
	{
		if (_parent != null)
		{
			_parent.SelectSquadCardButton(this);
		}

		if (squadButton)
		{
			squadButton.Deactivate();
		}
		Deactivate();

		ResetStatus();
	}

	private void OnDragStart ()
	{
		if (isDead)
		{
			// button is dead, do not process.
			return;
		}

		// A cooling-down item cannot start a drag. It also leaves the camera unfrozen, because the
		// freeze comes after this point.
		if (this.itemButton != null && isCoolingDown)
		{
			// do not select, the item is cooling down.
			return;
		}

		// benign disable camera - in update gracefully removed without the call `drag end`.
		if (RtsCamera.instance)
		{
			RtsCamera.instance.Freeze = true;
		}

		status = ButtonStatus.Dragging;

		// we weren't actively clicking, so no selection was made - select this card.
		if (_parent)
		{
			if (!_parent.IsSelectedCardButton(this))
			{
				SelectCard();
				// Selection made by the drag itself must not count as a press-selection. Otherwise
				// the click that follows would deselect the card at once.
				wasSelectedOnPress = false;
			}
		}

		Activate();

		// globally acknowledge dragging (while allowing release elsewhere to catch card drops)
		BattleControl.m_dragging = true;

		if (_parent)
		{
			_parent.ShowAndStartDragIndicator(
				_playerCard,
				cardImage.spriteName,
				background.spriteName,
				background);
			_parent.ShowDragIndicator();
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (_parent)
		{
			_parent.UpdateDragIndicator();
		}

		if (UICamera.isOverUI && UICamera.hoveredObject != null)
		{
			SquadBuilderButton buttonCheck = UICamera.hoveredObject.GetComponent<SquadBuilderButton>();
			if (buttonCheck && buttonCheck != this)
			{
				return;
			}
		}
	}

	private void OnDragEnd()
	{
		if (_parent)
		{
			_parent.StopDragIndicator();
			_parent.RemoveDragIndicator();
		}

		ResetStatus();
	}

	private void OnDragDropRelease(GameObject dropped)
	{
		if (_parent)
		{
			_parent.StopDragIndicator();
		}
	}

	/// <summary>
	/// This also unfreezes the camera that OnPress or OnDragStart froze, so every interaction path
	/// must end here.
	/// </summary>
	internal void ResetStatus ()
	{
		status = ButtonStatus.Idle;

		// release globally.
		BattleControl.m_dragging = false;

		if (RtsCamera.instance)
		{
			RtsCamera.instance.Freeze = false;
		}
	}

	internal void Deactivate ()
	{
		if (!isDeployed)
		{
			// Squad cards can always be activated again after deselection until deployed. Item
			// cards can only if they are not cooling down.
			if (squadButton != null || (itemButton != null && !isCoolingDown))
			{
				canActivate = true;
			}
		}
		if (itemButton != null)
		{
			itemButton.OnDeactivate();
		}
	}

	private void Activate ()
	{
		// Activate runs once per selection. Deactivate, or the end of a cooldown, must set
		// canActivate again before the next activation.
		if (!canActivate)
		{
			// cannot reactivate
			return;
		}
		if (squadButton != null)
		{
			squadButton.OnPush();
		}
		else if (itemButton != null)
		{
			itemButton.SetSelected(true);
			itemButton.OnActivate();
		}

		AudioManager.sharedInstance.PlaySound("button_click01", SoundInterruptType.DontInterrupt, false);

		// prevent reselecting and reactivating
		canActivate = false;
	}
	#endregion

	#region COOLDOWN
	public float m_CoolDownTime = 6.0f;
	protected float m_CoolDown;
	private float coolDownTotal;
	private bool isCoolingDown = false;

	/// <summary>
	/// When we drop the card the func comes before we join the squad, so run another method that activates the squad 
	/// </summary>
	internal void OnCardDeployed (float coolDown)
	{
		if (squadButton)
		{
			if (m_HPBarSpriteFG != null)
				NGUITools.SetActive(m_HPBarSpriteFG.gameObject, true);

			if (m_HPBarSpriteBG != null)
				NGUITools.SetActive(m_HPBarSpriteBG.gameObject, true);

			if (m_HPBarSpriteFrame != null)
				NGUITools.SetActive(m_HPBarSpriteFrame.gameObject, true);

			if (m_HPBarSquadColor != null)
				NGUITools.SetActive(m_HPBarSquadColor.gameObject, true);
		}

		// The use is spent and the count updated before the cooldown starts. This means a quantity
		// of 0 is already visible when CoolDownLoop checks it at the end.
		if (this.itemButton != null)
		{
			UseConsumable();
			this.canActivate = false;
			StartCoolDown(coolDown);
		}
		else if (squadButton != null)
		{
			// Once deployed, a squad card is never activated again. Later presses take the
			// isDeployed branch in OnPress and only select the existing squad.
			this.isDeployed = true;
			StartCoroutine(HPUpdater());
			if (this._cardType == eCardType.LEADER && CardBuffControl.instance)
			{
				CardBuffControl.instance.CardSpawn(this._cardName);
			}
		}
	}

	public void StartCoolDown (float timer)
	{
		// A second deploy during a cooldown does not restart or extend it. The time still left is
		// kept.
		if (this.isCoolingDown)
		{
			// do not start again, this is already cooling down.
			return;
		}
		this.m_CoolDown = timer;
		this.isCoolingDown = true;
		StartCoroutine(CoolDownLoop());
	}

	private IEnumerator CoolDownLoop ()
	{
		// canActivate stays false for the whole cooldown, so Activate does nothing until line 716.
		// Deactivate also will not set it back to true while isCoolingDown is set.
		canActivate = false;
		coolDownTotal = m_CoolDown;
		if (m_disabledOverlay != null)
		{
			NGUITools.SetActive(m_disabledOverlay.gameObject, true);
		}

		while (true)
		{
			m_CoolDown -= Time.deltaTime;
			if (m_disabledOverlay != null)
			{
				// The overlay drains in step with time left. With a 6 second cooldown and 1.5
				// seconds gone, fill is 4.5 / 6 = 0.75. If StartCoolDown is given 0 or less,
				// coolDownTotal is that value and the loop ends after one frame.
				m_disabledOverlay.fillAmount = m_CoolDown / coolDownTotal;
			}
			if (m_CoolDown <= 0f)
			{
				break;
			}
			yield return null;
		}

		isCoolingDown = false;
		// itemButton is read here with no null check, so this coroutine must only be started for
		// item cards. OnCardDeployed only starts it on that path.
		if (itemButton.ReadyAnimationName != string.Empty)
		{
			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.Play(itemButton.ReadyAnimationName);
			}
			else if (HUDPanel.instance)
			{
				GUIManager.Instance.PlayHudAnimation(itemButton.ReadyAnimationName);
			}
		}
		canActivate = true;
		if (m_disabledOverlay != null)
		{
			NGUITools.SetActive(m_disabledOverlay.gameObject, false);
		}
		// Only once the last cooldown ends is the card marked dead, so the final use still shows
		// its full cooldown before the card disappears.
		if (_powerupQuantity <= 0)
		{
			MarkDead();
		}
	}

	/// <summary>
	/// Sets the squad health bar, e.g. full when the card's squad has just spawned.
	/// </summary>
	internal void SetFillAmount (float amount)
	{
		if (m_HPBarSpriteFG != null)
		{
			m_HPBarSpriteFG.fillAmount = amount;
		}
	}

	private IEnumerator HPUpdater ()
	{
		while (squadButton != null)
		{
			if (m_HPBarSpriteFG != null && squadButton.m_Squad != null)
			{
				m_HPBarSpriteFG.fillAmount = squadButton.m_Squad.Health;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	#endregion COOLDOWN
}
