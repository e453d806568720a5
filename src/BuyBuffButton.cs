/*
 * Runs one buff shop entry. Init stores the buff, currency and price from its BuffShopItem and
 * fills the icon and price label. A click starts a coroutine that charges gold or rum; if the
 * charge succeeds, the entry switches to its bought visuals and tells BuffManager. SetBought and
 * GrayOut let the owner restore or dim the entry later.
 */
using System;
using UnityEngine;
using System.Collections;


public class BuyBuffButton : MonoBehaviour
{
	public UIButton _button;
	public BoxCollider _boxCollider;
	public UISprite _background;
	public UISprite _currencyIcon;
	public UILabel _currencyLabel;
	public GameObject _bought;
	public GameObject _available;

	protected BuffShopItem _parentPanel;
	protected BuffID _buffID;
	protected InGameCurrency _currency = InGameCurrency.RUM;
	protected int _currencyAmount;


	internal void Init( BuffShopItem parentPanel, BuffID buffID, InGameCurrency currency, int amount )
	{
		_parentPanel = parentPanel;
		_buffID = buffID;
		_currency = currency;
		_currencyAmount = amount;

		// A NONE buff hides the whole entry and skips the icon and label, so OnClick also has to
		// ignore it.
		if ( _buffID == BuffID.NONE )
		{
			NGUITools.SetActive( this.gameObject, false );
			return;
		}
	
		if ( _currencyIcon )
			_currencyIcon.spriteName = GetCurrencyType( _currency );
		if ( _currencyLabel )
			_currencyLabel.text = _currencyAmount.ToString();
	}


	void Awake()
	{}


	protected void OnClick()
	{
		if ( _buffID == BuffID.NONE )
			return;

		// Disabling the collider blocks repeated clicks while the purchase coroutine runs; within
		// this class only SetBought(true) turns it back on.
		if ( _boxCollider )
			_boxCollider.enabled = false;

		StopCoroutine( DeactivateItem() );
		StartCoroutine( DeactivateItem() );
	}


	internal void SetBought( bool available )
	{
		// Without both state objects the entry cannot show either state, so it is destroyed
		// instead.
		if ( _bought != null && _available != null )
		{
			NGUITools.SetActive( _bought, !available );
			NGUITools.SetActive( _available, available );
			if ( _button )
				_button.isEnabled = available;
			if ( available && _boxCollider )
				_boxCollider.enabled = true;
		}
		else
		{
			Destroy( this.gameObject );
		}
	}


	internal void GrayOut()
	{
		// SetBought(true) first restores the available visuals and collider; the button is
		// disabled afterwards so the gray state wins.
		SetBought( true );

		if ( _parentPanel != null )
		{
			if ( _currencyIcon )
				_currencyIcon.color = _parentPanel._grayOutColor;
			if ( _currencyLabel )
				_currencyLabel.color = _parentPanel._grayOutColor;
			if ( _background )
				_background.color = _parentPanel._grayOutColor;
		}

		if ( _button )
			_button.isEnabled = false;
	}


	internal string GetCurrencyType( InGameCurrency currency )
	{
		switch ( currency )
		{
			case ( InGameCurrency.GOLD ):
				return "coin_icon";

			case ( InGameCurrency.RUM ):
				return "rum_icon";

			default:
				break;
		}

		return String.Empty;
	}


	IEnumerator DeactivateItem()
	{
		if ( _currency == InGameCurrency.GOLD )
		{
			int cost = _currencyAmount;
			int currentMoney = GameManager.Instance.LocalPlayerGoldAmount();
			// On a shortfall the dialog gets the missing amount (cost 50 with 30 gold shows 20),
			// and the coroutine waits frame by frame until the dialog closes.
			if ( cost > currentMoney )
			{
				UIPanel notEnoughPanel = GUIManager.Instance.ShowNotEnoughResourcesDialog( cost - currentMoney );

				while ( GUIManager.Instance.NotEnoughDialogOpen )
				{
					yield return null;
				}

				if ( notEnoughPanel )
					Destroy( notEnoughPanel );
			}
		
			// Gold is read again because the balance may have changed while the dialog was open;
			// if still short, nothing is charged and the collider stays disabled.
			currentMoney = GameManager.Instance.LocalPlayerGoldAmount();
			if ( cost <= currentMoney )
			{
				GameManager.Instance.RemoveGold( cost );
				EventManager.Instance.AddEvent( PirateEventCreator.CurrencyUse( InGameCurrency.GOLD, cost, "Buy buff item - " + _buffID ) );
				SetBuffBought();
			}
		}
		else if ( _currency == InGameCurrency.RUM )
		{
			int cost = _currencyAmount;
			int currentLowCorn = GameManager.Instance.LocalPlayerRumAmount();
			if ( cost > currentLowCorn )
			{
				UIPanel notEnoughPanel = GUIManager.Instance.ShowNotEnoughResourcesDialog( 0, cost - currentLowCorn );

				while ( GUIManager.Instance.NotEnoughDialogOpen )
				{
					yield return null;
				}

				if ( notEnoughPanel )
					Destroy( notEnoughPanel );
			}

			currentLowCorn = GameManager.Instance.LocalPlayerRumAmount();
			if ( cost <= currentLowCorn )
			{
				GameManager.Instance.RemoveRum( cost );
				SetBuffBought();
			}
		}
	}


	void SetBuffBought()
	{
		NGUITools.SetActive( _bought, true );
		NGUITools.SetActive( _available, false );

		if ( BuffManager.Instance )
			BuffManager.Instance.AddBoughtBuffItem( _buffID );
	}
}
