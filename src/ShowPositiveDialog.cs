/*
 * On click, asks the linked rate prompt, if one is set, to show its enjoy window.
 */
using UnityEngine;

public class ShowPositiveDialog : MonoBehaviour
{
	public RateGamePrompt _parent;
	
	void OnClick()
	{
		if (_parent) _parent.ShowEnjoyWindow();
	}
}
