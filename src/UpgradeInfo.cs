/*
 * Shows one upgrade stat row as a base value plus a signed bonus, then animates the bonus into the
 * base. SetValue and SetStringValue store the numbers and redraw through DrawValue or
 * DrawStringValue, and both of those end in DisplayValues. ApplyChanges starts the UpdateValue
 * coroutine once; when that coroutine ends it raises OnUpdateOver and sets _updateFinished. Init
 * subscribes a row to another row's OnUpdateOver, so rows can be chained and each one animates
 * after the row before it finishes.
 */
using UnityEngine;
using System.Collections;

public class UpgradeInfo : MonoBehaviour
{
	public UILabel _infoName;
	public UILabel _infoValue;
	public UILabel _infoBonus;
	public UISprite _infoIcon;

	/// <summary>
	/// Row whose OnUpdateOver starts this row's ApplyChanges; the handler is removed in
	/// ApplyChanges and again in OnDestroy.
	/// </summary>
	private UpgradeInfo _parentInfo;
	private float _baseValue;
	private float _bonusValue;
	private string _strValue;

	public enum ValueType
	{
		NONE,
		INT,
		FLOAT,
		STRING
	}

	private ValueType _valueType;

	/// <summary>
	/// Set once by ApplyChanges and never cleared here, so later calls do not start a second
	/// coroutine.
	/// </summary>
	private bool _updating = false;
	public bool _updateFinished = false;
	public event System.Action OnUpdateOver;

	public void SetIcon(string icon)
	{
		if(_infoIcon)
			_infoIcon.spriteName = icon;
	}

	public void Init(UpgradeInfo a)
	{
		if(a == null) return;
		_parentInfo = a;
		_parentInfo.OnUpdateOver += ApplyChanges;
	}

	private void OnDestroy()
	{
		if(_parentInfo)
			_parentInfo.OnUpdateOver -= ApplyChanges;
	}

	public void SetValue(string name, float baseVal, float bonus, ValueType type)
	{
		_infoName.text = name;
		_valueType = type;
		_baseValue = baseVal;
		_bonusValue = bonus;
		DrawValue();
	}

	public void SetValue(string name, int baseVal, int bonus, ValueType type)
	{
		_infoName.text = name;
		_valueType = type;
		_baseValue = baseVal;
		_bonusValue = bonus;
		DrawValue();
	}

	public void SetStringValue(string name, string val, int baseVal, int bonus)
	{
		_infoName.text = name;
		_valueType = ValueType.STRING;
		_strValue = val;
		_baseValue = baseVal;
		_bonusValue = bonus;
		DrawStringValue();
	}

	private void DrawValue()
	{
		// INT values round up with CeilToInt, so 2.1 shows as "3"; other types show one decimal,
		// so 12.34 shows as "12.3".
		string additional, value = (_valueType != ValueType.INT) ? (_baseValue.ToString("F1")) : (Mathf.CeilToInt(_baseValue).ToString());
		additional = string.Empty;
		// A zero bonus leaves the bonus label empty; a positive bonus gets an explicit "+", and a
		// negative one keeps its own minus sign.
		if(_bonusValue != 0.0f)
		{
			if(_bonusValue > 0.0f)
			{
				additional = "+"+((_valueType != ValueType.INT) ? (_bonusValue.ToString("F1")) : (Mathf.Ceil(_bonusValue).ToString()));
			}
			else
			{
				additional = (_valueType != ValueType.INT) ? (_bonusValue.ToString("F1")) : (Mathf.Ceil(_bonusValue).ToString());
			}
		}
		DisplayValues(value, additional);
	}

	private void DrawStringValue()
	{
		int val = 0;
		// Every "{X}" is replaced by the base rounded to the nearest integer, so base 4.6 with
		// "Level {X}" gives "Level 5".
		string replaceVal = _strValue.Replace("{X}", (val = Mathf.RoundToInt(_baseValue)).ToString());
		string additional = string.Empty;
		if(_bonusValue != 0.0f)
		{
			if(_bonusValue > 0.0f)
			{
				additional = "+"+Mathf.RoundToInt(_bonusValue).ToString();
			}
			else
			{
				additional = Mathf.RoundToInt(_bonusValue).ToString();
			}
		}
		DisplayValues(replaceVal, additional);
	}

	private void DisplayValues(string value, string additional)
	{
		// The value and bonus labels are optional here; the name label is not checked by the
		// setters.
		if(_infoValue)
			_infoValue.text = value;
		if(_infoBonus)
			_infoBonus.text = additional;
	}

	public void ApplyChanges()
	{
		if(_updating)
			return;
		_updating = true;
		StartCoroutine(UpdateValue());
		// Unsubscribing after the start keeps later events from the parent from calling this
		// again.
		if(_parentInfo)
			_parentInfo.OnUpdateOver -= ApplyChanges;
	}

	IEnumerator UpdateValue()
	{
		if(_bonusValue != 0.0f)
		{
			float startVal = _baseValue;
			float endVal = _baseValue + _bonusValue;
			float bonusStart = _bonusValue;
			bool ascending = true;

			// t grows by upMulti per unscaled second, so a bonus of 50 (multiplier 2) takes about
			// half a second and one of 1500 (multiplier 0.5) about two. Because unscaled time is
			// used, the animation also runs when the time scale is zero.
			float dif = Mathf.Abs(_bonusValue);
			float upMulti;
			if(dif >= 1000)
				upMulti = 0.5f;
			else if(dif >= 100)
				upMulti = 1f;
			else if(dif >= 10)
				upMulti = 2f;
			else
				upMulti = 4f;
			float t = 0.0f;
			while(t < 1.0f)
			{
				if(ascending)
				{
					// The base moves toward base+bonus while the bonus shrinks to zero, so their
					// sum stays fixed: with base 10, bonus 5 and t 0.4, the row shows 12 and +3.
					_baseValue = Mathf.Lerp(startVal, endVal, t);
					_bonusValue = Mathf.Lerp(bonusStart, 0.0f, t);
				}
				else
				{
					_baseValue = Mathf.Lerp(_baseValue, endVal, t);
					_bonusValue = Mathf.Lerp(_bonusValue, 0.0f, t);
				}

				if(_valueType == ValueType.STRING)
					DrawStringValue();
				else
					DrawValue();

				t += upMulti * Time.unscaledDeltaTime;

				yield return null;
			}
			// The loop stops before drawing t = 1, so the exact end values are set and drawn here.
			_bonusValue = 0.0f;
			_baseValue = endVal;
			if(_valueType == ValueType.STRING)
				DrawStringValue();
			else
				DrawValue();

			// Both labels must be assigned at this point, unlike in DisplayValues.
			_infoValue.color = _infoBonus.color;
		}
		// Also with a zero bonus, where nothing animates, so the rows chained behind still run.
		if(OnUpdateOver != null)
			OnUpdateOver.Invoke();
		_updateFinished = true;
	}
}
