/*
 * On click, asks the linked rate prompt, if one is set, to show its no-enjoy window.
 */
using UnityEngine;

public class ShowNegativeDialog : MonoBehaviour
{
	public RateGamePrompt _parent;

	void OnClick()
	{
		if (_parent) _parent.ShowNoEnjoyWindow();
	}
}
