// Stands in for NGUI's UIToggle: a checkbox that a click (the OnClick message, see UICamera.Release)
// flips. Toggles of the same group (not 0) act as radio buttons: checking one unchecks the others.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>Every enabled toggle.</summary>
	static public List<UIToggle> list = new List<UIToggle>();

	public int group = 0;
	public bool optionCanBeNone = false;

	[SerializeField] bool mIsActive = false;

	/// <summary>Checked or not; a checked toggle of a group is only unchecked by checking another one,
	/// unless optionCanBeNone.</summary>
	public bool value
	{
		get { return mIsActive; }
		set { if (group == 0 || value || optionCanBeNone) Set(value); }
	}

	void OnEnable () { if (!list.Contains(this)) list.Add(this); }
	void OnDisable () { list.Remove(this); }

	void OnClick ()
	{
		if (enabled && UICamera.currentTouchID != -2) value = !value;
	}

	void Set (bool state)
	{
		if (mIsActive == state) return;
		if (state && group != 0)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				UIToggle cb = list[i];
				if (cb != this && cb.group == group) cb.Set(false);
			}
		}
		mIsActive = state;
	}
}
