/*
 * Switches a rate-the-game dialog among three panels: an initial prompt, a positive-feedback panel
 * and a negative-feedback panel. Start shows the initial prompt. ShowEnjoyWindow and
 * ShowNoEnjoyWindow each activate one panel, hide the other two and load the matching localized
 * title and body text. Every referenced object is optional, and a missing one is skipped.
 */
using UnityEngine;

public class RateGamePrompt : MonoBehaviour
{
	public GameObject _initialPrompt;

	public GameObject _positiveFeedback;

	public GameObject _negativeFeedback;

	public UILabel _title;

	public UILabel _dialogText;

	private void Start()
	{
		if ((bool)_initialPrompt)
		{
			NGUITools.SetActive(_initialPrompt, true);
		}
		if ((bool)_positiveFeedback)
		{
			NGUITools.SetActive(_positiveFeedback, false);
		}
		if ((bool)_negativeFeedback)
		{
			NGUITools.SetActive(_negativeFeedback, false);
		}
		if ((bool)_title)
		{
			// Keys are looked up in the "Text" table, and each state uses a matching HEADER and
			// TEXT key pair.
			_title.text = Language.Get("RATE_ME_FIRST_WINDOW_HEADER", "Text");
		}
		if ((bool)_dialogText)
		{
			_dialogText.text = Language.Get("RATE_ME_FIRST_WINDOW_TEXT", "Text");
		}
	}

	internal void ShowEnjoyWindow()
	{
		if ((bool)_initialPrompt)
		{
			NGUITools.SetActive(_initialPrompt, false);
		}
		if ((bool)_positiveFeedback)
		{
			NGUITools.SetActive(_positiveFeedback, true);
		}
		if ((bool)_negativeFeedback)
		{
			NGUITools.SetActive(_negativeFeedback, false);
		}
		if ((bool)_title)
		{
			_title.text = Language.Get("RATE_ME_ENJOY_WINDOW_HEADER", "Text");
		}
		if ((bool)_dialogText)
		{
			_dialogText.text = Language.Get("RATE_ME_ENJOY_WINDOW_TEXT", "Text");
		}
	}

	internal void ShowNoEnjoyWindow()
	{
		if ((bool)_initialPrompt)
		{
			NGUITools.SetActive(_initialPrompt, false);
		}
		if ((bool)_positiveFeedback)
		{
			NGUITools.SetActive(_positiveFeedback, false);
		}
		if ((bool)_negativeFeedback)
		{
			NGUITools.SetActive(_negativeFeedback, true);
		}
		if ((bool)_title)
		{
			_title.text = Language.Get("RATE_ME_NOENJOY_WINDOW_HEADER", "Text");
		}
		if ((bool)_dialogText)
		{
			_dialogText.text = Language.Get("RATE_ME_NOENJOY_WINDOW_TEXT", "Text");
		}
	}
}
