// Stands in for NGUI's UIInput: a text field. There is no keyboard; the game (or a player stand-in
// typing) sets `value`, which is validated, cut to characterLimit, shown on the label (the label's
// first text when empty) and reported to onChange; Submit reports it to onSubmit.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum Validation
	{
		None,
		Integer,
	}

	/// <summary>The field whose onChange or onSubmit list is being called.</summary>
	static public UIInput current;

	public UILabel label;
	public Validation validation = Validation.None;
	public int characterLimit = 0;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue;

	string mDefaultText = "";
	bool mDoInit = true;

	public string value
	{
		get
		{
			if (mDoInit) Init();
			return mValue ?? "";
		}
		set
		{
			if (mDoInit) Init();
			string val = Validate(value);
			if (mValue == val) return;
			mValue = val;
			UpdateLabel();
			if (current == null && EventDelegate.IsValid(onChange))
			{
				current = this;
				try { EventDelegate.Execute(onChange); }
				finally { current = null; }
			}
		}
	}

	/// <summary>Selected as the field being typed into.</summary>
	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (!value) { if (isSelected) UICamera.selectedObject = null; }
			else UICamera.selectedObject = gameObject;
		}
	}

	void Init ()
	{
		mDoInit = false;
		if (label != null) mDefaultText = label.text;
	}

	void Start ()
	{
		if (mDoInit) Init();
		UpdateLabel();
	}

	/// <summary>Calls onSubmit with the current value.</summary>
	public void Submit ()
	{
		if (!NGUITools.GetActive(this) || current != null) return;
		current = this;
		try { EventDelegate.Execute(onSubmit); }
		finally { current = null; }
	}

	void UpdateLabel ()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
	}

	/// <summary>The text with the characters the validation refuses taken out, cut to characterLimit.</summary>
	protected string Validate (string val)
	{
		if (string.IsNullOrEmpty(val)) return "";
		StringBuilder sb = new StringBuilder(val.Length);
		for (int i = 0; i < val.Length; ++i)
		{
			char c = (validation != Validation.None) ? Validate(sb.ToString(), sb.Length, val[i]) : val[i];
			if (c != 0) sb.Append(c);
		}
		if (characterLimit > 0 && sb.Length > characterLimit) return sb.ToString(0, characterLimit);
		return sb.ToString();
	}

	/// <summary>The character to insert at pos, or 0 when the validation refuses it (as NGUI's).</summary>
	protected char Validate (string text, int pos, char ch)
	{
		if (validation == Validation.Integer)
		{
			if (ch >= '0' && ch <= '9') return ch;
			if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
			return (char)0;
		}
		return ch;
	}
}
