/*
 * Shows one buff in the buff shop and keeps its row in step with the buff's state. Setup reads the
 * buff's static data from BuffManager, fills the labels, icons and buy button, and locks the row
 * when the buff shop building is below the buff's level requirement. It then calls SetEnabled,
 * which the static OnBuffStateChanged event also drives; that event is subscribed in Awake and
 * removed in OnDestroy. Turning the row off shows the duration bar and starts UpdateDuration,
 * which refreshes the bar and remaining-time label once a second until the bar is hidden.
 */
using System.Collections;
using System;
using UnityEngine;

public class BuffShopItem : MonoBehaviour
{
	protected InGameCurrency _currency = InGameCurrency.RUM;
	protected string _nameLocalization = string.Empty;
	internal BuffShop buffShop;
	public BuyBuffButton _buttonScript;
	public BuffID _buffID;
	public UISprite _buffSprite;
	public UISprite _buffSpriteSmall;
	public UILabel _nameLabel;
	public UILabel _descriptionLabel;
	public UILabel _yieldAmountLabel;
	public UILabel _durationLabel;
	public GameObject _grayOutLayer;
	/// <summary>
	/// Tint that Lock applies to every optional sprite and label; alpha stays at 255, so only the
	/// colour dims.
	/// </summary>
	public Color _grayOutColor = new Color32(180, 180, 180, byte.MaxValue);
	public UISprite _fillBar;
	public UISprite _emptyBar;
	public UISprite _specularBar;
	/// <summary>
	/// Overwritten in Setup from BuffManager, and Setup passes its inverse to SetEnabled, so an
	/// already active buff shows as bought.
	/// </summary>
	protected bool _inUse = true;
	protected int _currencyAmount;
	protected BuffCategory _category;
	protected buffYieldType _yieldType;
	protected int _yield;
	protected int _priority;
	protected int _duration;
	protected int _levelRequirement;
	public GameObject _durationBar;
	public UISlider _durationBarSlider;

	/// <summary>
	/// Set only by Lock and never cleared; once true, every later SetEnabled call returns at once.
	/// </summary>
	private bool _locked;

	private WaitForSeconds _waitOneSecond = new WaitForSeconds(1.0f);

	private void Awake()
	{
		BuffManager.OnBuffStateChanged += new Action<BuffID, bool, bool>(OnBuffStateChanged);
	}

	private void OnDestroy()
	{
		BuffManager.OnBuffStateChanged -= new Action<BuffID, bool, bool>(OnBuffStateChanged);
		StopCoroutine(UpdateDuration());
	}

	internal void Setup(BuffID buffID)
	{
		_buffID = buffID;
		// NONE, a missing BuffManager or an ID with no static data each destroy the row and end
		// Setup before any UI is touched.
		if (_buffID == BuffID.NONE)
		{
			Destroy(gameObject);
			return;
		}
		StaticBuff staticBuff = default(StaticBuff);
		staticBuff.Init();
		if (BuffManager.Instance != null)
		{
			_inUse = BuffManager.Instance.GetIsBuffActive(true, _buffID);
			if (BuffManager.Instance.GetStaticBuffByID(_buffID, ref staticBuff))
			{
				_currency = staticBuff.resourceType;
				_duration = (int)staticBuff.buffDuration;
				_levelRequirement = (int)staticBuff.levelReq;
				_nameLocalization = staticBuff.buffNameLocalizationId;
				_currencyAmount = (int)staticBuff.buffPriceResource;
				_priority = staticBuff.buffPriority;
				_yield = (int)staticBuff.buffYield;
				_yieldType = staticBuff.yieldType;
				_category = staticBuff.buffCategory;
			}
			else
			{
				Destroy(gameObject);
				return;
			}
		}
		else
		{
			Destroy(gameObject);
			return;
		}
		if (_buttonScript != null)
		{
			_buttonScript.Init(this, _buffID, _currency, _currencyAmount);
		}
		if (_nameLabel != null)
		{
			_nameLabel.text = Language.Get(_nameLocalization, "Text");
		}
		if ((bool)BuffManager.Instance)
		{
			BuffManager.Instance.SetActiveBuffIcon(_yieldType, _buffSprite, true);
			BuffManager.Instance.SetActiveBuffIcon(_yieldType, _buffSpriteSmall, false);
		}
		string text;
		if (_yieldAmountLabel != null)
		{
			// Mathf.Sign gives 1 for zero and positives, so a yield of 15 shows "+15%" and 0 shows
			// "+0%", while -10 gets no prefix and shows "-10%" from the number's own sign.
			text = ((!(Mathf.Sign(_yield) != -1f)) ? string.Empty : "+");
			_yieldAmountLabel.text = text + _yield + "%";
		}
		if (_descriptionLabel != null && _yieldAmountLabel != null)
		{
			// The text key is the buff ID's enum name plus "_DESC", with {X} replaced by the
			// duration from the static data.
			_descriptionLabel.text = Language.Get(_buffID + "_DESC", "Text").Replace("{X}", _duration.ToString());
		}
		int buildingLevel = BuildingManager.Instance.GetBuildingLevel(eBuildingType.BUFF_SHOP);
		if (_levelRequirement > buildingLevel)
		{
			// Lock runs before SetEnabled, so the _locked guard already holds and the row stays
			// greyed out with its duration bar hidden.
			Lock();
		}
		SetEnabled(!_inUse);
	}

	private void OnBuffStateChanged(BuffID buffID, bool active, bool ignore)
	{
		// The event is static and can fire after this component is destroyed, which the Unity null
		// check catches; calls flagged ignore are skipped.
		if (!(this == null) && buffID == _buffID && _buffID != BuffID.NONE && !ignore)
		{
			SetEnabled(!active);
		}
	}

	private void Lock()
	{
		_locked = true;
		if ((bool)_buttonScript)
		{
			_buttonScript.GrayOut();
		}
		if ((bool)_nameLabel)
		{
			_nameLabel.color = _grayOutColor;
		}
		if ((bool)_buffSprite)
		{
			_buffSprite.color = _grayOutColor;
		}
		if ((bool)_buffSpriteSmall)
		{
			_buffSpriteSmall.color = _grayOutColor;
		}
		if ((bool)_descriptionLabel)
		{
			_descriptionLabel.color = _grayOutColor;
		}
		if ((bool)_durationLabel)
		{
			_durationLabel.color = _grayOutColor;
		}
		if ((bool)_fillBar)
		{
			_fillBar.color = _grayOutColor;
		}
		if ((bool)_emptyBar)
		{
			_emptyBar.color = _grayOutColor;
		}
		if ((bool)_specularBar)
		{
			_specularBar.color = _grayOutColor;
		}
		if ((bool)_yieldAmountLabel)
		{
			_yieldAmountLabel.color = _grayOutColor;
		}
		NGUITools.SetActive(_grayOutLayer, state: true);
		_descriptionLabel.text = Language.Get("CONSUMABLE_LOCKED", "Text").Replace("{X}", _levelRequirement.ToString());
		NGUITools.SetActive(_durationBar, state: false);
		NGUITools.SetActive(_descriptionLabel.gameObject, state: true);
	}

	public void SetEnabled(bool isEnabled)
	{
		if (_locked)
		{
			return;
		}
		if ((bool)_buttonScript)
		{
			_buttonScript.SetBought(isEnabled);
		}
		NGUITools.SetActive(_durationBar, !isEnabled);
		NGUITools.SetActive(_descriptionLabel.gameObject, isEnabled);
		if (!isEnabled)
		{
			StartCoroutine(UpdateDuration());
		}
		else
		{
			StopCoroutine(UpdateDuration());
		}
	}

	private System.Collections.IEnumerator UpdateDuration()
	{
		if (this == null || _buffID == BuffID.NONE)
		{
			yield break;
		}
		ActiveBuff activeBuff = default(ActiveBuff);
		activeBuff.Init();
		if ((bool)BuffManager.Instance)
		{
			activeBuff = BuffManager.Instance.GetActiveBuff(true, _buffID);
		}
		if (activeBuff.buff.buffId != _buffID)
		{
			yield break;
		}
		// The buff duration is read as hours, so a duration of 2 gives 7200 seconds.
		TimeSpan total = new TimeSpan((int)activeBuff.buff.buffDuration, 0, 0);
		float totalSeconds = (float)total.TotalSeconds;
		string timeFormat = Language.Get("UI_TIME", "Text");
		// Ends once SetEnabled(true) or Lock hides the duration bar, checked after each one-second
		// wait.
		while (_durationBar.activeSelf)
		{
			TimeSpan remaining = activeBuff.endTime.Subtract(NetworkManager.GetCurrentUTCTime());
			if ((bool)_durationBarSlider)
			{
				float remainingSeconds = (float)remaining.TotalSeconds;
				// Fill is the elapsed fraction: with 7200 s total and 1800 s left it is 1 - 0.25 =
				// 0.75, and after the end time remaining is held at 0, so the bar is full.
				_durationBarSlider.value = Mathf.Clamp01(1f - Mathf.Max(remainingSeconds, 0f) / totalSeconds);
			}
			if ((bool)_durationLabel)
			{
				_durationLabel.text = timeFormat.Replace("{X}", ToolKit.GetTimeAsString(remaining));
			}
			yield return _waitOneSecond;
		}
	}
}
