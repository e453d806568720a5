/*
 * Shows and hides a HUD element, and each time it is enabled replays a single 0.3-second scale-up
 * from zero to full size on its TweenScale. Without a tween it sets full scale at once.
 */
using UnityEngine;

public class CloneHUDElementReceiver : MonoBehaviour
{
	TweenScale _TS;

	internal void Show()
	{
		NGUITools.SetActive(this.gameObject, true);
	}

	internal void Hide()
	{
		NGUITools.SetActive(this.gameObject, false);
	}

	void OnEnable()
	{
		if(_TS == null)
		{
			_TS = GetComponent<TweenScale>();
		}

		if(_TS != null)
		{
			_TS.to = Vector3.one;
			_TS.from = Vector3.zero;
			_TS.duration = 0.3f;
			_TS.style = UITweener.Style.Once;
			
			// Resetting first makes the animation start again from zero scale on every enable.
			_TS.ResetToBeginning();
			_TS.enabled = true;
			_TS.PlayForward();
		}
		else
		{
			this.gameObject.transform.localScale = Vector3.one;
		}
	}
}
