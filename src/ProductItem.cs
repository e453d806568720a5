/*
 * A draggable card tile built on the NGUI drag-and-drop item: it fills its widgets from a card's
 * data and the player's copy of that card, and moves between a pool of cards and SelectionSlot
 * targets. Init reads CardManager once to set the art, piece progress, stat panel and level badge,
 * and stores whether the card can be upgraded, which gates the upgrade particles. A drag runs
 * OnDragDropStart, which lifts the item above everything, scales and tilts it, and then
 * OnDragDropRelease, which puts it in a valid slot or sends it back to its original parent, then
 * fixes widget depths and grid layout. All instances share a static list and a static
 * currentDragged field. While the item sits in a slot, its presses are forwarded to that slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProductItem : UIDragDropItem {

	/// <summary>
	/// Awake adds each item here and OnDestroy removes it; OnDragDropStart walks this list to hide
	/// the upgrade particles of every item.
	/// </summary>
	public static List<ProductItem> allInstances = new List<ProductItem>();
	/// <summary>
	/// Set at drag start and cleared at release only if it still points to this item, so releasing
	/// one item never clears another item's drag.
	/// </summary>
	public static ProductItem currentDragged = null;

	/// <summary>
	/// When a touch starts the drag, this point's localPosition is subtracted from the item's
	/// position, so the card hangs from the touch by this handle.
	/// </summary>
	public Transform dragPoint;										// This describes the point that is the "handle" of the item, that we'll be dragging by.
	public UISprite backgroundSprite;
	public UISprite backgroundDamagedSprite;
	public UILabel amountLabel;
	public UILabel usageAmountLabel;								// Amount of usage left
	public UISprite flag;											// New Item flag
	public UILabel flagLabel;
	/// <summary>
	/// Scale used whenever the item ends up outside a slot (back in the pool or on a non-slot
	/// target); an item placed in a slot uses Vector3.one instead.
	/// </summary>
	public Vector3 originalScale = new Vector3(0.7f, 0.7f, 0.7f);

	[Header("Indicator")]
	public UISprite incidatorSprite;								// Sizetype warning icon
	public UILabel indicatorLabel;									// Sizetype label
	public GameObject healingIcon;

	[Header("Progress bar")]
	public UIProgressBar progressBar;
	public UILabel proressBarLabel;
	public GameObject cancelButton;
	public UISprite upgradeArrow;
	public UISprite progressBorder;
	/// <summary>
	/// Pulsing tween on the upgrade arrow, created by Init the first time the card can be upgraded
	/// and reused on later Init calls.
	/// </summary>
	private TweenScale arrowTween;

	[Header("Info data")]
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UISprite imageSprite;
	public GameObject levelObject;

	[Header("Requirement stuff")]
	public UILabel requirementLabel;
	public UISprite requirementLock;

	[Header("Price info")]
	public GameObject goldPrice;
	public GameObject rumPrice;
	public UILabel goldPriceLabel;
	public UILabel rumPriceLabel;
	public UISprite goldPriceIcon;
	public UISprite rumPriceIcon;
	public UIGrid priceGrid;

	[Header("Button")]
	public UIButton infoButton;
	public UIWidget purchaseButton;
	public UILabel purchaseButtonLabel;
	public UISprite purchaseButtonBackground;

	[Header("Instant finish button")]
	public GameObject instantFinishButton;
	public UILabel instantFinishPriceLabel;
	public UILabel instantFinishTimeLabel;

	[Header("Tutorial")]
	public TutorialElement _tutorialElement;

	[Header("Long Press")]
	public LongPress _longPress;

	[Header("Glow")]
	public UISprite glowSprite;

	[Header("Upgrade particles")]
	public GameObject upgradeParticlesBig;
	public GameObject upgradeParticlesSmall;
	public GameObject upgradeParticlesXSmall;

	[Header("Card Info")]
	public GameObject heal;
	public GameObject health;
	public GameObject damage;

	public UILabel lblHeal;
	public UILabel lblHealth;
	public UILabel lblDamage;
	public UISprite bgSprite;
	public GameObject cardInfo;

	[Header("Level")]
	public GameObject goLevel;
	public UISprite spriteLevel;
	public UILabel lblLevel;

	[HideInInspector] public eCardName cardName;
	[HideInInspector] public eCardType cardType;
	public UIWidget widget;
	/// <summary>
	/// Where the item returns when released off any valid target or pulled out of a slot; when
	/// unset, the parent it had before the drag (mParent) is used.
	/// </summary>
	public Transform originalParent;
	/// <summary>
	/// Written by Init from the piece progress (pieces/cost &gt;= 1) and read through CanUpgrade.
	/// </summary>
	public bool canUpgrade;

	/// <summary>
	/// The instantiated info panel; non-null means a panel is open, so InfoClicked opens no second
	/// one, and CloseInfo destroys it.
	/// </summary>
	internal GameObject detailsPanelObject;
	/// <summary>
	/// Created in Awake and reused for every scale change; dragTweenRotation below is created on
	/// the first drag.
	/// </summary>
	private TweenScale dragTweenScale;
	private TweenRotation dragTweenRotation;
	/// <summary>
	/// The slot holding this item, set at release (null unless dropped into a slot) and cleared by
	/// RemoveConnectionSlot; it decides whether presses go to the slot and whether a click opens
	/// the info panel.
	/// </summary>
	[System.NonSerialized] public SelectionSlot cardSlot;
	/// <summary>
	/// Called with the old parent, the new parent and this item after each reparenting in drag
	/// start, release and RemoveConnectionSlot.
	/// </summary>
	public System.Action<Transform, Transform, ProductItem> onParentChanged;

	/// <summary>
	/// Faster than using 'transform' directly.
	/// </summary>
	public Transform cachedTransform { get { return mTrans; } }

	/// <summary>
	/// Starts non-interactable, so the item cannot be dragged until EnableDrag(true) is called.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		interactable = false;
		widget = GetComponent<UIWidget>();
		SetHealingIcon(false);
		allInstances.Add(this);

		// TweenScale.Begin creates and starts a tween; disabling it at once keeps the component
		// for later drags without playing it now.
		dragTweenScale = TweenScale.Begin(gameObject, 0.1f, Vector3.one);
		dragTweenScale.enabled = false;
	}

	void OnDestroy(){
		allInstances.Remove (this);
	}

	/// <summary>
	/// Closes any open info panel and, if the item is hidden mid-drag, ends the drag with whatever
	/// is under the pointer as the surface.
	/// </summary>
	protected override void OnDisable(){
		// Close all Panel
		CloseInfo();

		if (mDragging)
			base.StopDragging(UICamera.hoveredObject);
	}

	
	/// <summary>
	/// Toggles only when the state differs, so repeated calls with the same value do nothing.
	/// </summary>
	public void Glow(bool aActive)
	{
		if (NGUITools.GetActive(glowSprite.cachedGameObject) != aActive)
			NGUITools.SetActive(glowSprite.cachedGameObject, aActive);
	}
	
	public void GlowColor(Color32 aColor)
	{
		if (glowSprite)
			glowSprite.color = aColor;
	}

	public void SetName(eCardName aName)
	{
		if (nameLabel)
			nameLabel.text = Language.Get("CARD_" + aName, "Cards");
	}

	/// <summary>
	/// Pulses the glow alpha between 0 and 1: sin gives -1..1, times 0.5 plus 0.5 gives 0..1,
	/// repeating every π seconds; real time keeps it pulsing while the time scale is 0.
	/// </summary>
	private void LateUpdate()
	{
		if (glowSprite)
			glowSprite.alpha = Mathf.Sin (Time.realtimeSinceStartup * 2f) * 0.5f + 0.5f;
	}

	public void SetHealingIcon(bool aActive)
	{
		if (NGUITools.GetActive(healingIcon) != aActive)
			NGUITools.SetActive(healingIcon, aActive);
	}

	internal void DisableButtons()
	{
		// Remove unwanted buttons
		if (infoButton != null)
			NGUITools.SetActive(infoButton.gameObject, false);
		if (flag != null)
			NGUITools.SetActive(flag.gameObject, false);
		if (usageAmountLabel != null)
			NGUITools.SetActive(usageAmountLabel.gameObject, false);

		// Disable production bar
		if (progressBar) NGUITools.SetActive(progressBar.gameObject, false);
	}

	/// <summary>
	/// The new flag is cleared first, so it goes away even when a panel is already open or no panel
	/// can be loaded.
	/// </summary>
	public void InfoClicked()
	{
		// Remove new flag
		PlayerCard playerCard = CardManager.GetPlayerCardWithName(cardName);
		if (playerCard && playerCard.IsNew)
		{
			playerCard.IsNew = false;
			SetFlag(false);
		}

		// Any missing step (open panel, empty resource path, asset not found) returns before the
		// screens are told an info panel is showing.
		if (detailsPanelObject != null)
			return;

		// Find info panel path
		string path = GUIManager.Instance.GetPanelResourceName(PanelContainer.ContainerID.UNIT_INFO_SCREEN);
		if (string.IsNullOrEmpty(path))
			return;

		// Find info panel resources
		Object asset = ResourceManager.Load(path, null);
		if (asset == null)
			return;

		if (BlacksmithScreen.instance != null)
			BlacksmithScreen.instance.OnInfoShowen(true);
		if (SquadSelectionScreen.instance != null)
			SquadSelectionScreen.instance.OnInfoShowen(true);

		// The panel is parented under the GUI anchor and its local transform reset, so it sits on
		// the anchor rather than on this card.
		detailsPanelObject = Object.Instantiate(asset) as GameObject;

		if (detailsPanelObject)
		{
			Transform t = detailsPanelObject.transform;
			t.parent = GUIManager.Instance.uiAnchor.transform;
			t.ResetLocal();

			// Hook it up to the details panel
			CardDetailsPanel p = detailsPanelObject.GetComponent<CardDetailsPanel>();
			if (p)
				p.Init(cardName);
		}
	}

	/// <summary>
	/// Turns off the press-and-hold action, so holding the card no longer queues it for healing.
	/// </summary>
	public void DisablePressAndHold()
	{
		// The component is destroyed and the field nulled, so later Init calls skip writing the
		// card name to it.
		if (_longPress != null)
		{
			Destroy(_longPress);
			_longPress = null;
		}
	}

	/// <summary>
	/// Shows the card's stat panel over it for a moment, for instance after the card could not be
	/// queued for healing.
	/// </summary>
	public void StartTooltip()
	{
		// Needs the stat panel and an active object, since coroutines cannot start on an inactive
		// GameObject.
		if (!cardInfo || !NGUITools.GetActive(this))
			return;
		// Stopping by name before starting again restarts the 2-second timer, so repeated calls
		// keep the panel up for 2 seconds after the last one; stopping by string only works for
		// coroutines started by string.
		StopCoroutine("HideTooltip");
		ShowCardInfo(true);
		StartCoroutine("HideTooltip");
	}

	private System.Collections.IEnumerator HideTooltip()
	{
		yield return new WaitForSeconds(2f);
		ShowCardInfo(false);
	}

	/// <summary>
	/// The damage alert, the healing icon, is shown while the card is damaged.
	/// </summary>
	public void UpdateShowHideAlertAnimation()
	{
		PlayerCard playerCard = CardManager.GetPlayerCardWithName(cardName);
		// A card the player does not own (null) shows no healing icon.
		SetHealingIcon(playerCard != null && playerCard.IsDamaged());
	}

	public void CloseInfo()
	{
		if (detailsPanelObject)
		{
			Destroy(detailsPanelObject);
			detailsPanelObject = null;
		}
	}

	/// <summary>
	/// Ignored during a drag. Disabling also clears the pending press and touch, so a press already
	/// under way cannot turn into a drag.
	/// </summary>
	public void EnableDrag(bool aActive)
	{
		if (mDragging)
			return;
		interactable = aActive;
		if (!aActive)
		{
			mPressed = false;
			mTouch = null;
			base.StopDragging(cardSlot ? cardSlot.gameObject : null);
		}
	}

	/// <summary>
	/// The steps run in order: notify the screen, hide every item's particles, scale and tilt,
	/// register as dragged, switch off input, reparent, position, then refresh layout.
	/// </summary>
	protected override void OnDragDropStart()
	{
		if (SquadSelectionScreen.instance)
			SquadSelectionScreen.instance.IsDragging(true);

		foreach (var card in allInstances)
		{
			card.HideUpgradeParticles();
		}

		currentDragged = this;

		// Create Drag
		if (dragTweenScale)
		{
			// Tweens from the current scale (usually originalScale or the slot scale) up to full
			// size over 0.1 s.
			dragTweenScale.from = cachedTransform.localScale;
			dragTweenScale.to = Vector3.one;
			dragTweenScale.ResetToBeginning();
			dragTweenScale.PlayForward();
		}
		else
		{
			mTrans.localScale = Vector3.one;
		}
		
		if (dragTweenRotation == null)
		{
			// Tilts the card -7 degrees about z over 0.1 s; release plays this tween in reverse to
			// straighten it.
			dragTweenRotation = TweenRotation.Begin(gameObject, 0.1f, Quaternion.Euler(0, 0, -7));
			dragTweenRotation.quaternionLerp = true;
		}
		else
		{
			dragTweenRotation.ResetToBeginning();
			dragTweenRotation.PlayForward();
		}

		// Add a new entry to the static array of dragged items
		if (!UIDragDropItem.draggedItems.Contains(this))
			UIDragDropItem.draggedItems.Add(this);

		if (mDragScrollView != null)
			mDragScrollView.enabled = false;
		// Only the first of button, collider or 2D collider found is switched off, so raycasts
		// reach what lies under the dragged card; release switches the same one back on.
		if (mButton != null)
			mButton.isEnabled = false;
		else if (mCollider != null)
			mCollider.enabled = false;
		else if (mCollider2D != null)
			mCollider2D.enabled = false;

		// Clear all state variables
		Transform myTrans = mTrans;
		// The old mParent is kept for the callback before mParent is replaced by the current
		// parent, which release later uses as the fallback return parent.
		Transform myParent = mParent;
		mParent = myTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		// Grid and table are found from the parent the item is leaving, so the repositions at the
		// end close the gap it leaves there.
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

		// Re-parent so that it's above everything
		if (UIDragDropRoot.root != null)
			mTrans.parent = UIDragDropRoot.root;
		
		// If currently being pressed, we must position by touch
		if (mTouch != null)
		{
			// The world position is converted to local so z can be zeroed in the drag root's space
			// before subtracting the handle offset.
			mTrans.position = UICamera.lastWorldPosition;
			Vector3 pos = mTrans.localPosition;
			pos.z = 0f;

			if (dragPoint)
				pos -= dragPoint.localPosition;
			mTrans.localPosition = pos;
		}
		else
		{
			Vector3 pos = mTrans.localPosition;
			pos.z = 0f;
			mTrans.localPosition = pos;
		}

		// Notify the widgets that the parent has been changed
		TweenPosition tp = GetComponent<TweenPosition>();
		// Position tweens and springs are switched off so they cannot pull the card back while it
		// follows the pointer.
		if (tp != null)
			tp.enabled = false;
		SpringPosition sp = GetComponent<SpringPosition>();
		if (sp != null)
			sp.enabled = false;
		NGUITools.MarkParentAsChanged(gameObject);

		// Play the callback.
		if (onParentChanged != null)
			onParentChanged(myParent, mParent, this);

		if (mTable != null)
			mTable.repositionNow = true;

		if (mGrid != null)
			mGrid.repositionNow = true;
	}
	
	/// <summary>
	/// A cloned drag item is destroyed on release; otherwise the item is placed, its layout
	/// refreshed, and in both cases the drag tweens are played and OnDragDropEnd runs.
	/// </summary>
	protected override void OnDragDropRelease(GameObject surface)
	{
		if (SquadSelectionScreen.instance)
			SquadSelectionScreen.instance.IsDragging(false);

		if (currentDragged == this)
		{
			currentDragged = null;
		}

		if (!cloneOnDrag)
		{
			// If we're still interactable, enable the button
			if (mButton != null)
				mButton.isEnabled = true;
			else if (mCollider != null)
				mCollider.enabled = true;
			else if (mCollider2D != null)
				mCollider2D.enabled = true;

			// Find out if we're being dropped on something
			DragTarget target = (surface != null) ? NGUITools.FindInParents<DragTarget>(surface) : null;
			// The DragTarget is searched upwards from the surface, so dropping on a child widget
			// of a slot still finds the slot.
			SelectionSlot slot = target as SelectionSlot;
			
			// If it's not a valid slot or the slot is locked, another reset position
			if (slot != null)
			{
				// A slot is rejected when it is locked or holds another card type; both slot and
				// target are then nulled and the card goes back. Only a locked slot of the same
				// type shows the unlock message.
				if (slot.Locked || slot.cardType != cardType)
				{
					if (slot.Locked && slot.cardType == cardType)
					{
						GUIManager.Instance.ShowImportantMessage(Language.Get("UNLOCK_SLOT_"+cardType, "Text"));
					}
					slot = null;
					target = null;
				}
			}

			// If we have dragged something into a valid slot
			if (target)
			{
				if (slot)
				{
					// If something is already in it, swap the two
					if (slot.cardName != eCardName.NONE)
					{
						ProductItem SlotItem;
						SlotItem = slot.GetComponentInChildren<ProductItem>();
						if (SlotItem)
						{
							SlotItem.RemoveConnectionSlot();
						}
						slot.RemoveCard();
					}

					// Set the proper card type (not the sprite!) on the slot
					slot.SetCard(cardName);
				}
				else if (SelectionSlots.instance)  // Remove card name from the selection
				{
					SelectionSlots.instance.RemoveCardFromSlots(cardName);
				}

				// Notify the widgets that the parent has been changed
				target.DropItem(this);

				// reparentTarget, when set, lets a target hold its items under a child rather than
				// its own transform.
				mTrans.parent = (target.reparentTarget != null) ? target.reparentTarget : target.transform;

				if (dragTweenScale)
				{
					dragTweenScale.from = mTrans.localScale;
					dragTweenScale.to = slot ? Vector3.one : originalScale;
				}
				else
				{
					mTrans.localScale = slot ? Vector3.one : originalScale;
				}
				if(slot){
					// Only slots center the card; other targets keep the local position it was
					// dropped at.
					mTrans.localPosition = Vector3.zero;
				}
			}
			else
			{
				// Put card back to the others
				if (originalParent)
				{
					mTrans.parent = originalParent;
				}
				else
				{
					mTrans.parent = mParent;
				}

				if (dragTweenScale)
				{
					dragTweenScale.from = mTrans.localScale;
					dragTweenScale.to = originalScale;
				}
				else
				{
					mTrans.localScale = originalScale;
				}

				if (SelectionSlots.instance)  // Remove card name from the selection
				{
					SelectionSlots.instance.RemoveCardFromSlots(cardName);
				}
			}

			// Visually update the grid
			bool wasActive;
			// The old parent is kept for the callback before mParent is moved to the new parent,
			// and grid and table are then found from the new parent.
			Transform myParent = mParent;
			mParent = mTrans.parent;

			mGrid = NGUITools.FindInParents<UIGrid>(mParent);
			mTable = NGUITools.FindInParents<UITable>(mParent);

			// The scroll view coroutine and the depth refresh run only while the object is active,
			// since a coroutine cannot start on an inactive GameObject.
			wasActive = NGUITools.GetActive(this);
			if (wasActive && mDragScrollView != null)
				StartCoroutine(EnableDragScrollView());

			// Notify the widgets that the parent has been changed
			NGUITools.MarkParentAsChanged(gameObject);

			if (wasActive)
				RefreshWidgetIndex();

			// Play the callback.
			if (onParentChanged != null)
				onParentChanged(myParent, mParent, this);

			if (mTable != null) mTable.repositionNow = true;
			if (mGrid != null) mGrid.repositionNow = true;

			// Null when the card went back or onto a non-slot target, which sends later presses
			// and clicks back to the item itself.
			this.cardSlot = slot;
		}
		else
		{
			NGUITools.Destroy(gameObject);
		}

		// Reset Dragging
		if (dragTweenScale)
		{
			dragTweenScale.ResetToBeginning();
			dragTweenScale.PlayForward();
		}
		if (dragTweenRotation)
		{
			dragTweenRotation.PlayReverse();
		}

		OnDragDropEnd();
	}

	// Force remove slot parenting
	// not nice, but it's fix for "back to the heap"
	internal void RemoveConnectionSlot()
	{
		if (originalParent)
		{
			mTrans.parent = originalParent;
		}
		else
		{
			mTrans.parent = mParent;
		}
		if (dragTweenScale)
		{
			dragTweenScale.from = mTrans.localScale;
			dragTweenScale.to = originalScale;
			dragTweenScale.ResetToBeginning();
			dragTweenScale.PlayForward();
		}
		else
		{
			mTrans.localScale = originalScale;
		}
		Transform myParent = mParent;
		mParent = mTrans.parent;
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		cardSlot = null;
		bool wasActive = NGUITools.GetActive(this);
		if (wasActive)
			RefreshWidgetIndex();
		if (wasActive && mDragScrollView != null)
			StartCoroutine(EnableDragScrollView());
		NGUITools.MarkParentAsChanged(gameObject);
		if (onParentChanged != null)
			onParentChanged(myParent, mParent, this);
		if (mTable != null)
			mTable.repositionNow = true;
		if (mGrid != null)
			mGrid.repositionNow = true;
		if (SquadSelectionScreen.instance)
			SquadSelectionScreen.instance.IsDragging(false);
	}

	/// <summary>
	/// Keeps the item's widgets drawn above its new parent: when its root widget is below the
	/// nearest parent widget, every widget of the item is raised by the gap plus one. Example:
	/// parent depth 5, item depth 2, so diff is 4 and the item's root moves to 6.
	/// </summary>
	internal void RefreshWidgetIndex()
	{
		if (widget)
		{
			if (mParent == null)
				mParent = !mTrans ? null : mTrans.parent;
			UIWidget parentWidget = NGUITools.FindInParents<UIWidget>(mParent);
			int widgetDepth = 0;
			// widgetDepth takes the parent widget's depth whenever a parent widget is found, even
			// when the branch is skipped; it stays 0 only when none is found.
			if (parentWidget && widget.depth < (widgetDepth = parentWidget.depth))
			{
				int diff = Mathf.Max(0, widgetDepth - widget.depth) + 1;
				var allWidgets = widget.GetComponentsInChildren<UIWidget>(true);
				for(int i=0;i<allWidgets.Length;i++)
				{
					var w = allWidgets[i];
					w.depth = w.depth + diff;
				}
			}
			if (mParent)
			{
				// After NormalizeWidgetDepths renumbers the widgets under the parent in order from
				// zero, each is lifted by the parent widget depth; with depth 5, widgets
				// renumbered 0..3 become 5..8.
				NGUITools.NormalizeWidgetDepths(mParent.gameObject);
				var allWidgets = mParent.GetComponentsInChildren<UIWidget>(true);
				for(int i=0;i<allWidgets.Length;i++)
				{
					var w = allWidgets[i];
					w.depth = w.depth + widgetDepth;
				}
			}
		}
	}

	public void ResetPress(){
		// Runs OnPress(false) by hand, so a slotted item also forwards the release to its slot.
		OnPress(false); 
	}
	
	override protected void OnPress(bool pressed)
	{
		// A slotted item that is not dragging forwards the press to its slot unless the slot locks
		// press events; a release is also passed to the base class so its press state resets.
		if (!mDragging && cardSlot && !cardSlot.LockPressEvent)
		{
			cardSlot.OnPress(pressed);
			if (!pressed)
				base.OnPress(false);
			return;
		}
		// On release by the same touch, mDragStartTime is set to float.MaxValue so a pending
		// delayed drag never starts, and a drag already running is stopped with the slot as
		// surface.
		if (!pressed && mPressed && mTouch == UICamera.currentTouch)
		{
			mPressed = false;
			mTouch = null;
			mDragStartTime = float.MaxValue;
			if (mDragging)
				base.StopDragging(cardSlot ? cardSlot.gameObject : null);
		}
		else
			base.OnPress(pressed);
	}

	// onClick event
	protected void OnClick()
	{
		// Opens info only while the blacksmith screen exists, and never for a dragging or slotted
		// item.
		if (!BlacksmithScreen.instance) return;
		if (mDragging) return;
		if (cardSlot) return;

		InfoClicked();
	}

	private void SetFlag(bool aActive)
	{
		if (flag && NGUITools.GetActive(flag) != aActive)
			NGUITools.SetActive(flag.cachedGameObject, aActive);
	}

	#region Data Init

	/// <summary>
	/// Use by WarehouseScreen only.
	/// </summary>
	public void Init(eCardName aCardName, PlayerCard aPlayerCard)
	{
		cardName = aCardName;

		CardData aCardData = CardManager.GetCardDataWithName(aCardName);
		if (aCardData != null)
			cardType = aCardData.GetCardType();

		bool isDamaged = false;

		int level = 0;
		if (aPlayerCard != null)
		{
			if (aPlayerCard.IsDamaged())
				isDamaged = true;
			level = aPlayerCard.Level;
		}

		// Setup usage amount
		if (usageAmountLabel)
		{
			int usageAmount = 0;
			// Only powerup cards set the usage text; for other cards usageAmount stays 0 and the
			// label is hidden.
			var powerupCardData = aCardData as PowerupCardData;
			if (powerupCardData != null)
			{
				usageAmount = powerupCardData.GetAmount(level);
				usageAmountLabel.text = usageAmount > 0 ? usageAmount.ToString() : string.Empty;
			}
			if (NGUITools.GetActive(usageAmountLabel) != (usageAmount != 0))
				NGUITools.SetActive(usageAmountLabel.cachedGameObject, usageAmount != 0);
		}

		bool isNew = (aPlayerCard != null && aPlayerCard.IsNew);
		SetFlag(isNew);

		if (_tutorialElement)
			_tutorialElement.descriptor.cardName = cardName;
		
		if (_longPress != null)
			_longPress.cardName = cardName;

		if (aPlayerCard != null)
		{
			// setup level
			if (levelLabel)
				levelLabel.text = aPlayerCard == null ? string.Empty : Language.Get("CARD_LEVEL", "Cards").Replace("{X}", aPlayerCard.Level.ToString());
		}
		else NGUITools.SetActive(levelObject, false);

		// setup image
		if (imageSprite)
		{
			imageSprite.spriteName = CardManager.GetCardSprite(cardName);
			// A card the player does not own gets a pale tint with alpha 5, a damaged owned card a
			// red tint with alpha 5, and any other owned card plain opaque white.
			Color32 defaultColor = new Color32(199, 214, 222, 5);
			if (aPlayerCard != null) // inventory card
			{
				defaultColor = isDamaged ? new Color32(154, 18, 18, 5) : new Color32(255, 255, 255, 255);
			}

			imageSprite.color = defaultColor;
		}

		if (aCardData != null)
		{
			if (backgroundSprite) // setup background color
				backgroundSprite.spriteName = CardManager.GetCardBackground(aCardData.Rarity);
			if (progressBorder)	// setup progress bar border color
				progressBorder.spriteName = CardManager.GetCardProgressBarBackground(aCardData.Rarity);
		}

		if (backgroundDamagedSprite && NGUITools.GetActive(backgroundDamagedSprite) != isDamaged)
			NGUITools.SetActive(backgroundDamagedSprite.cachedGameObject, isDamaged);

		SetHealingIcon(isDamaged);
		
		//---------------------------------------------------------------------------
		int starsAmount = CardManager.GetPlayerCardLevel(aCardName);
		if (progressBar && proressBarLabel)
		{
			if (aPlayerCard != null) // inventory card
			{
				int pieces = aPlayerCard.Amount;
				int cost = CardManager.GetNextLevelAmountRequirement(cardName);
				// A cost of 0 or less counts as full. Example: 3 pieces and cost 5 give 0.6, a
				// blue bar and a hidden arrow; 5 of 5 give 1.0, a green bar and a pulsing arrow; 0
				// pieces give a grey bar.
				float progress = cost <= 0 ? 1.0f : (float)pieces / (float)cost;

				// Below level 10 the label shows pieces/cost, e.g. "3/5"; from 10 up it reads "Max
				// level" while the bar still shows progress.
				if (starsAmount < 10)
				{
					proressBarLabel.text = pieces.ToString() + "/" + cost.ToString();
				}
				else
				{
					proressBarLabel.text = "Max level";
				}

				bool canUpgrade = progress >= 1.0f;
				this.canUpgrade = canUpgrade;
				Color32 progressBarColor =
					canUpgrade ? new Color32(69, 220, 4, 255) // green
						: (progress != 0f ? new Color32(76, 126, 133, 255) //blue
							: new Color32(191, 191, 191, 255)); // grey

				progressBar.value = progress;
				progressBar.foregroundWidget.color = progressBarColor;
				if (upgradeArrow)
				{
					upgradeArrow.color = progressBarColor;
					if (canUpgrade)
					{
						NGUITools.SetActive(upgradeArrow.gameObject, true);
						if (arrowTween == null)
						{
							// PingPong between the arrow's scale and 1.2 over 0.5 s, ignoring the
							// time scale so it animates while the game is paused.
							arrowTween = TweenScale.Begin(upgradeArrow.cachedGameObject, 0.5f, new Vector3(1.2f, 1.2f, 1.2f));
							arrowTween.ignoreTimeScale = true;
							arrowTween.style = UITweener.Style.PingPong;
							arrowTween.method = UITweener.Method.EaseOut;
						}

						arrowTween.PlayForward();
					}
					else
					{
						NGUITools.SetActive(upgradeArrow.gameObject, false);
						if (arrowTween)
						{
							arrowTween.ResetToBeginning();
							arrowTween.enabled = false;
						}
					}
				}
			}
			else // new one, there is no progress
			{
				// The bar is set full and grey before being hidden, and any arrow tween is reset
				// and stopped.
				proressBarLabel.text = string.Empty;
				progressBar.value = 1f;
				progressBar.foregroundWidget.color = new Color32(191, 191, 191, 255); // grey
				if (upgradeArrow)
				{
					upgradeArrow.color = new Color32(191, 191, 191, 255);
					if (arrowTween)
					{
						arrowTween.ResetToBeginning();
						arrowTween.enabled = false;
					}
				}
				NGUITools.SetActive(progressBar.gameObject, false);
			}
		}
		//---------------------------------------------------------------------------


		//---------------------------------------------------------------------------
		int amount = 0;
		
		// Each stat row is hidden when its value at starsAmount is 0 or less; this method never
		// switches a row back on.
		if (lblHeal)
		{
			amount = aCardData.GetHealing(starsAmount);
			if (amount > 0)
			{
				lblHeal.text = amount.ToString();
			}
			else
			{
				NGUITools.SetActive(heal, false);
			}
		}
		
		if (lblHealth)
		{
			amount = aCardData.GetHitPoints(starsAmount);
			if (amount > 0)
			{
				lblHealth.text = amount.ToString();
			}
			else
			{
				NGUITools.SetActive(health, false);
			}
		}
		
		if (lblDamage)
		{
			amount = aCardData.GetDamage(starsAmount);
			
			if (amount > 0)
			{
				lblDamage.text = amount.ToString();
			}
			else
			{
				NGUITools.SetActive(damage, false);
			}
		}
		
		// The background's top, left and right edges anchor to the first active row in the order
		// heal, health, damage, padded by 15; with no active row the whole stat panel is hidden.
		if (NGUITools.GetActive(heal))
		{
			bgSprite.topAnchor.target = heal.transform;
			bgSprite.topAnchor.absolute = 15;
			
			bgSprite.leftAnchor.target = heal.transform;
			bgSprite.leftAnchor.absolute = -15;
			
			bgSprite.rightAnchor.target = heal.transform;
			bgSprite.rightAnchor.absolute = 15;
		}
		else if (NGUITools.GetActive(health))
		{
			bgSprite.topAnchor.target = health.transform;
			bgSprite.topAnchor.absolute = 15;
			
			bgSprite.leftAnchor.target = health.transform;
			bgSprite.leftAnchor.absolute = -15;
			
			bgSprite.rightAnchor.target = health.transform;
			bgSprite.rightAnchor.absolute = 15;
		}
		else if (NGUITools.GetActive(damage))
		{
			bgSprite.topAnchor.target = damage.transform;
			bgSprite.topAnchor.absolute = 15;
			
			bgSprite.leftAnchor.target = damage.transform;
			bgSprite.leftAnchor.absolute = -15;
			
			bgSprite.rightAnchor.target = damage.transform;
			bgSprite.rightAnchor.absolute = 15;
		}
		else
		{
			NGUITools.SetActive(cardInfo, false);
		}
		
		int height = 0;
		
		// The bottom edge anchors to the first active row in the order damage, health, heal,
		// padded by 15, and that row is placed at y 0.
		if (NGUITools.GetActive(damage))
		{
			bgSprite.bottomAnchor.target = damage.transform;
			bgSprite.bottomAnchor.absolute = -15;
			
			damage.transform.localPosition = new Vector3(damage.transform.localPosition.x, height);
			
			height += damage.GetComponent<UIWidget>().height;
		}
		else if (NGUITools.GetActive(health))
		{
			bgSprite.bottomAnchor.target = health.transform;
			bgSprite.bottomAnchor.absolute = -15;
			
			health.transform.localPosition = new Vector3(health.transform.localPosition.x, height);
			
			height += health.GetComponent<UIWidget>().height;
		}
		else if (NGUITools.GetActive(heal))
		{
			bgSprite.bottomAnchor.target = heal.transform;
			bgSprite.bottomAnchor.absolute = -15;
			
			heal.transform.localPosition = new Vector3(heal.transform.localPosition.x, height);
			
			height += heal.GetComponent<UIWidget>().height;
		}
		
		// Without damage, health moves to y 0, the bottom of the panel.
		if (health && !NGUITools.GetActive(damage))
		{
			health.transform.localPosition = new Vector3(health.transform.localPosition.x, 0);
		}
		
		if (heal)
		{
			// Heal sits one label height up when exactly one of health and damage is active, and
			// at y 0 when neither is; with both active its position is left as it is.
			if ((!NGUITools.GetActive(health) && NGUITools.GetActive(damage)) || (NGUITools.GetActive(health) && !NGUITools.GetActive(damage)))
			{
				heal.transform.localPosition = new Vector3(heal.transform.localPosition.x, lblHeal.height);
			}
			else if (!NGUITools.GetActive(health) && !NGUITools.GetActive(damage))
			{
				heal.transform.localPosition = new Vector3(heal.transform.localPosition.x, 0);
			}
		}
		
		// The level badge shows only for an undamaged card of level 1 or more; levels 1–4, 5–7 and
		// 8–10 pick one of three sprites, and higher levels keep the current sprite.
		if (starsAmount > 0 && !isDamaged)
		{
			lblLevel.text = starsAmount.ToString();
			
			switch (starsAmount)
			{
				case 1:
				case 2:
				case 3:
				case 4:
					spriteLevel.spriteName = "Level_Icon_1-4";
					break;
				case 5:
				case 6:
				case 7:
					spriteLevel.spriteName = "Level_Icon_5-7";
					break;
				case 8:
				case 9:
				case 10:
					spriteLevel.spriteName = "Level_Icon_8-10";
					break;
				default:
					break;
			} 
		}
		else
		{
			NGUITools.SetActive(goLevel, false);
		}
		//---------------------------------------------------------------------------
	}

	#endregion

	#region Upgrade particles

	public bool CanUpgrade
	{
		get{ return this.canUpgrade; }
	}

	/// <summary>
	/// Selects which particle object ActivateUpgradeParticles turns on; Big, Small and XSmall map
	/// to the three particle fields.
	/// </summary>
	public enum CardUpgradeParticles
	{
		All = 0,
		Big = 1, //bottom of screen
		Middle = 2, //blacksmith button
		Small = 3, //looooking like middle, but small
		XSmall = 4, //near card in inventory
	}
	
	public void ActivateUpgradeParticles(CardUpgradeParticles p = CardUpgradeParticles.All)
	{
		// Nothing is shown unless the last Init found enough pieces to upgrade.
		if (!CanUpgrade) return;

		switch (p)
		{
		case CardUpgradeParticles.Big:
			if (upgradeParticlesBig && !upgradeParticlesBig.activeSelf)
				upgradeParticlesBig.SetActive(true);
			break;
		case CardUpgradeParticles.Small:
			if (upgradeParticlesSmall && !upgradeParticlesSmall.activeSelf)
				upgradeParticlesSmall.SetActive(true);
			break;
		case CardUpgradeParticles.XSmall:
			if (upgradeParticlesXSmall && !upgradeParticlesXSmall.activeSelf)
				upgradeParticlesXSmall.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// After showing, the panel is hidden again when all three stat rows are inactive, so an empty
	/// panel never appears.
	/// </summary>
	public void ShowCardInfo(bool show)
	{
		if(cardInfo){
			NGUITools.SetActive(cardInfo, show);
			if(!NGUITools.GetActive(heal))
			{
				if(!NGUITools.GetActive(health) && !NGUITools.GetActive(damage))
				{
					NGUITools.SetActive(cardInfo, false);
				}
			}
		}
	}

	/// <summary>
	/// Only active particle objects are switched off; OnDragDropStart calls this on every item so
	/// no particles show during a drag.
	/// </summary>
	public void HideUpgradeParticles()
	{
		if (upgradeParticlesBig && upgradeParticlesBig.activeSelf)
			upgradeParticlesBig.SetActive(false);

		if (upgradeParticlesSmall && upgradeParticlesSmall.activeSelf)
			upgradeParticlesSmall.SetActive(false);

		if (upgradeParticlesXSmall && upgradeParticlesXSmall.activeSelf)
			upgradeParticlesXSmall.SetActive(false);
	}
	#endregion
}
