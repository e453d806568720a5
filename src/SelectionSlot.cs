/*
 * A card slot of one card type that stores a single card name, can be locked, and on press asks
 * its parent SelectionSlots to select it. Selecting plays a short upward position tween and a
 * sound, and deselecting plays the tween back. When either tween finishes, the slot renormalizes
 * its widget depths. Locking blocks SetCard and forces deselection.
 */
using UnityEngine;

public class SelectionSlot : DragTarget 
{
	public UILabel _text;
	public UIWidget widget;
	public UISprite background;
	public UISprite _lock;
	public BoxCollider cachedCollider;

	public eCardType cardType;

	/// <summary>
	/// When set, presses on a card in this slot stay with the card instead of going to the slot.
	/// </summary>
	public bool LockPressEvent;

	public SelectionSlots parentSlot;

	private TweenScale m_TweenScale;
	private TweenPosition m_TweenPosition;
	internal bool m_isSelected = false;
	private int m_DefaultDepth = 0;
	private eCardName m_CardIdentifierType;
	private bool m_Locked;
	public eCardName cardName { get { return m_CardIdentifierType; } }
	private void SetCardName(eCardName value) {
		m_CardIdentifierType = value;
	}

	public bool Locked { get { return m_Locked; } }
	private void SetLockedValue(bool value) {
		m_Locked = value;
	}

	/// <summary>
	/// When the slot is locked, SetCard returns false and leaves the card unchanged; RemoveCard
	/// does not check the lock.
	/// </summary>
	public bool SetCard( eCardName value )
	{
		if( Locked ) {
			return false;
		}
		SetCardName( value );
		return true;
	}

	public void RemoveCard()
	{
		SetCardName( eCardName.NONE );
	}

	void Awake()
	{
		if( cachedCollider == null )
			cachedCollider = GetComponent<BoxCollider>();
		if( widget == null )
			widget = GetComponent<UIWidget>();
		if( widget )
			m_DefaultDepth = widget.depth;
		if(reparentTarget == null)
			reparentTarget = transform.FindChild("Card");
		if(reparentTarget == null)
			reparentTarget = transform;
		if( parentSlot == null )
			parentSlot = NGUITools.FindInParents<SelectionSlots>(transform);
		
		// The tween moves the slot 50 units up over 0.05 seconds from its Awake position. It is
		// rewound to the start here so the slot only rises when SetSelected plays it forward.
		m_TweenPosition = TweenPosition.Begin(gameObject, 0.05f, transform.localPosition + new Vector3(0f,50f,0f), false);
		m_TweenPosition.ResetToBeginning();
		EventDelegate.Add(m_TweenPosition.onFinished, TweenFinished);
		
		SetCardName( eCardName.NONE );
	}

	public void SetLocked( bool value ) {
		SetLockedValue( value );
		if( _lock ) {
			NGUITools.SetActive(_lock.cachedGameObject, Locked);
		}
		if( _text ) {
			// The text key is built from the card type, with a suffix when locked: a locked UNIT
			// slot looks up "SLOT_UNIT_LOCKED", and an unlocked one looks up "SLOT_UNIT".
			string key = "SLOT_" + cardType.ToString();
			if( Locked ) {
				key += "_LOCKED";
			}
			_text.text = Language.Get(key, "Text");
		}
		if( background ) {
			background.color = (Locked == false) ? new Color32(89,117,52,255) : new Color32(62, 69, 73, 255);
		}
	}

	public void OnPress(bool isPressed)
	{
		if(isPressed == true && parentSlot)
		{
			// Pressing a slot that is already selected does nothing, so the tween and sound are
			// not replayed.
			if(m_isSelected == true)
				return;
			parentSlot.SelectSlot(this);
		}
	}

	public void SetSelected(bool Value)
	{
		// A locked slot always ends up deselected, whatever the caller passes.
		if( Locked ) {
			Value = false;
		}
		m_isSelected = Value;
		if(m_isSelected == true)
		{
			if(m_TweenScale)
				m_TweenScale.PlayForward();
			if(m_TweenPosition)
				m_TweenPosition.PlayForward();
			if(AudioManager.sharedInstance)
				AudioManager.sharedInstance.PlaySound("general_spawn", true);
		}else{
			if(m_TweenScale)
				m_TweenScale.PlayReverse();
			if(m_TweenPosition)
				m_TweenPosition.PlayReverse();
		}
	}

	void TweenFinished(){
		NormalizeDepth();
	}

	public void NormalizeDepth(){
		if(m_isSelected)
		{
			// Depths are normalized first and then shifted. While the slot is selected, every
			// child widget gets +1000 so it sorts above unselected slots. Otherwise each widget is
			// offset by the depth this widget had on Awake.
			NGUITools.NormalizeWidgetDepths(widget.cachedGameObject);
			UIWidget[] Widgets = widget.GetComponentsInChildren<UIWidget>(true); 
			for(int i = 0; i < Widgets.Length; i++){
				UIWidget Temp = Widgets[i];
				Temp.depth = Temp.depth + 1000;
			}
		}else{
			NGUITools.NormalizeWidgetDepths(widget.cachedGameObject);
			UIWidget[] Widgets = widget.GetComponentsInChildren<UIWidget>(true); 
			for(int i = 0; i < Widgets.Length; i++){
				UIWidget Temp = Widgets[i];
				Temp.depth = Temp.depth + m_DefaultDepth;
			}
		}
	}
}
