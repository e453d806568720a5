/*
 * Shows a received gift and its actions. Awake wires the buttons, hides the content group and
 * turns the rudder on. Init fills the labels from the GiftBarrel with amounts clamped at zero,
 * then asks the server whether a gift back to the author is allowed. The reply, or a missing
 * NetworkManager, reveals the content and turns the rudder off. OK adds the gift only when both
 * gold and rum fit. Close and background destroy the popup after hiding the barrel again.
 */
using UnityEngine;

public class GiftPopUp : MonoBehaviour
{
	/// <summary>
	/// Stays inactive from Awake until CanGiftResponse runs or Init finds no NetworkManager.
	/// </summary>
	public GameObject _hidableGroup;

	public DisplayRudder _rudder;

	public UILabel _senderLabel;
	public UILabel _messageLabel;

	public UILabel _goldAmountLabel;
	int _goldAmount;

	public UILabel _rumAmountLabel;
	int _rumAmount;

	public UILabel _skullAmountLabel;
	int _skullAmount;

	public GameObject _infoButton;
	public GameObject _giftBackButton;
	public GameObject _closeButton;
	public GameObject _background;
	public GameObject _okButton;

	public UISprite _giftBackSprite;
	public UILabel _giftBackLabel;
	string _giftBackId;
	/// <summary>
	/// Stays false until a reply says "1", so gift back is refused before the reply arrives or when
	/// the server is unreachable.
	/// </summary>
	bool _giftBackEnabled;

	GiftBarrel _currentGift;
	public GiftBarrel _gift
	{
		get{ return _currentGift;}
		set{ _currentGift = value;}
	}

	public void Awake()
	{
		if(_infoButton)
		{
			UIEventListener.Get(_infoButton).onClick += OnInfoClick;
		}

		if(_giftBackButton)
		{
			UIEventListener.Get(_giftBackButton).onClick += OnGiftBackClick;
		}

		if(_closeButton)
		{
			UIEventListener.Get(_closeButton).onClick += CloseButtonClick;
		}

		if(_background)
		{
			UIEventListener.Get(_background).onClick += CloseButtonClick;
		}

		if(_okButton)
		{
			UIEventListener.Get(_okButton).onClick += OkButtonClick;
		}

		NGUITools.SetActive(_hidableGroup, false);
	
		if(_rudder)
		{
			_rudder.Init(_rudder.gameObject);
			_rudder.SetActive(true);
		}
	}

	/// <summary>
	/// Removes each handler that Awake added, under the same null checks.
	/// </summary>
	public void OnDestroy()
	{
		if(_infoButton)
		{
			UIEventListener.Get(_infoButton).onClick -= OnInfoClick;
		}
		
		if(_giftBackButton)
		{
			UIEventListener.Get(_giftBackButton).onClick -= OnGiftBackClick;
		}

		if(_okButton)
		{
			UIEventListener.Get(_okButton).onClick -= OkButtonClick;
		}
		
		if(_closeButton)
		{
			UIEventListener.Get(_closeButton).onClick -= CloseButtonClick;
		}

		if(_background)
		{
			UIEventListener.Get(_background).onClick -= CloseButtonClick;
		}
	}
	
	public void Init(GiftBarrel gift)
	{
		// A null or destroyed gift leaves the popup with its content still hidden.
		if(!gift)
		{
			return;
		}

		_gift = gift;

		if(_senderLabel)
		{
			_senderLabel.text = Language.Get("TREASURE_CHEST_MESSAGE").Replace("{X}", gift.PlayerName);
		}

		if(_messageLabel)
		{
			_messageLabel.text = gift.Message;
		}

		_goldAmount = gift.GoldAmount;
		
		// Example: a gift amount of -5 shows "0", and OkButtonClick then adds 0.
		if(_goldAmount < 0)
		{
			_goldAmount = 0;
		}

		if(_goldAmountLabel)
		{
			_goldAmountLabel.text = _goldAmount.ToString();
		}

		_rumAmount = gift.RumAmount;
		
		if(_rumAmount < 0)
		{
			_rumAmount = 0;
		}

		if(_rumAmountLabel)
		{
			_rumAmountLabel.text = _rumAmount.ToString();
		}

		_skullAmount = gift.SkullAmount;
		
		if(_skullAmount < 0)
		{
			_skullAmount = 0;
		}
		
		if(_skullAmountLabel)
		{
			_skullAmountLabel.text = _skullAmount.ToString();
		}

		_giftBackId = gift.PlayerId;
		//check can gift request

		if(NetworkManager.Instance)
		{
			string url = string.Format("/cangift/{0}?recipient={1}", GameManager.Instance.GetPlayerId(), _giftBackId);

			NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(url, null, CanGiftResponse));
		}
		else
		{
			NGUITools.SetActive(_hidableGroup, true);

			if(_rudder)
			{
				_rudder.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The content is revealed even when the reply cannot be parsed, and gift back then stays
	/// disabled.
	/// </summary>
	void CanGiftResponse(string data)
	{
		// True once the popup has been destroyed, for example when it was closed before the reply
		// came.
		if(this == null)
		{
			return;
		}

		JSONObject json = new JSONObject(data);
		if(json)
		{
			if(json.HasField("available"))
			{
				_giftBackEnabled = (json["available"].str == "1");
				if(!_giftBackEnabled)
				{
					if(_giftBackSprite)
					{
						_giftBackSprite.color = Color.grey;
					}

					if(_giftBackLabel)
					{
						_giftBackLabel.color = Color.grey;
					}
				}
			}
		}

		NGUITools.SetActive(_hidableGroup, true);
		
		if(_rudder)
		{
			_rudder.SetActive(false);
		}
	}

	void OnInfoClick(GameObject go)
	{
		// Unity defers Destroy to the end of the frame, so the profile still opens after the
		// close.
		CloseButtonClick(null);

		if(_gift)
		{
			_gift.HideBarrel();
		}

		if(GUIManager.Instance)
		{
			GUIManager.Instance.ShowProfile(_giftBackId, PanelContainer.ContainerID.PLAYERPROFILE);
		}
	}

	void OnGiftBackClick(GameObject go)
	{
		if(_giftBackEnabled)
		{
			if(_gift)
			{
				_gift.HideBarrel();
			}

			if(GUIManager.Instance)
			{
				GUIManager.Instance.ShowSendGiftDialog(_giftBackId);
			}
		}
		else
		{
			if(GUIManager.Instance)
			{
				string message = Language.Get("TREASURE_CHEST_ONE_PER_DAY", "Text");
				GUIManager.Instance.ShowImportantMessage(message);
			}
		}
	}

	void OkButtonClick(GameObject go)
	{
		//Have all the amount
		bool haveAllGold = true;
		bool haveAllRum = true;

		if(GameManager.Instance)
		{
			// Gold is refused when current gold plus the gift exceeds GetFreeGoldSpace. Example:
			// 900 + 200 > 1000 refuses it. A zero amount skips the check.
			if(_goldAmount > 0 && GameManager.Instance.LocalPlayerGoldAmount()+_goldAmount > GameManager.Instance.GetFreeGoldSpace())
			{
				haveAllGold = false;
			}

			if(_rumAmount > 0 && GameManager.Instance.LocalPlayerRumAmount()+_rumAmount > GameManager.Instance.GetFreeRumSpace())
			{
				haveAllRum = false;
			}

			// All or nothing: the three resources are added together, or none are and the barrel
			// is hidden again.
			if(haveAllGold && haveAllRum)
			{
				GameManager.Instance.AddGold(_goldAmount, false);
				GameManager.Instance.AddRum(_rumAmount, false);
				GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount()+_skullAmount);
				if(_gift)
				{
					_gift.RemoveBarrel();
				}
				
				PirateEventCreator.GiftCollected(_giftBackId, _goldAmount, _rumAmount, _skullAmount);
			}
			else
			{
				if(GUIManager.Instance)
				{
					string message = Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
					GUIManager.Instance.ShowImportantMessage(message);
				}
				
				if(_gift)
				{
					_gift.HideBarrel();
				}
			}
		}
	}

	/// <summary>
	/// Shared by the close button and the background.
	/// </summary>
	void CloseButtonClick(GameObject go)
	{
		if(_gift)
		{
			_gift.HideBarrel();
		}

		Destroy(this.gameObject);
	}
}
