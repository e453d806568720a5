/*
 * Hides the indicator at start and shows it once this object is clicked; a missing indicator is
 * ignored.
 */
using UnityEngine;

public class ShowSearchIndicator : MonoBehaviour
{
	public GameObject Indicator;

	void Start()
	{
		if (Indicator != null)
			NGUITools.SetActive(Indicator, false);
	}

	void OnClick()
	{
		if (Indicator != null)
			NGUITools.SetActive(Indicator, true);
	}
}
