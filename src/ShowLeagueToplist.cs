/*
 * Division button that opens its tier's top list and marks itself active.
 */
using System;
using UnityEngine;

public class ShowLeagueToplist : MonoBehaviour
{
	public GameObject _activeButton;

	private void OnClick()
	{
		// The tier comes from the name: Tier3Button leaves 3, so tier 2 is shown.
		string text = base.name.Replace("Tier", string.Empty).Replace("Button", string.Empty);
		ShowLeagueTopListPanel component = base.transform.parent.GetComponent<ShowLeagueTopListPanel>();
		component.ShowTopFromLeague(int.Parse(text) - 1);
	}

	public void Activate(bool enable)
	{
		this._activeButton.SetActive(enable);
	}
}
