/*
 * Polls the remaining replay time every 0.2 seconds and shows it as minutes and seconds on the
 * attached UILabel, until that label is gone.
 */
using UnityEngine;
using System.Collections;

public class ReplayTimeLeftLabel : MonoBehaviour
{
	public UILabel m_SpeedLabel = null;

	// Use this for initialization
	void Start ()
	{
		m_SpeedLabel = GetComponent<UILabel>();
		if (m_SpeedLabel != null)
		{
			// The coroutine starts only when a UILabel is found on this object.
			StartCoroutine(UpdateLabel());
		}
	}

	private IEnumerator UpdateLabel()
	{
    int time = 0;
    while (m_SpeedLabel != null)
    {
      time = ReplayManager.Instance.GetReplayableTimeRemaining();
      // For example, 125 seconds shows "02:05"; minutes are not capped, so 6000 shows "100:00".
      m_SpeedLabel.text = string.Format("{0}:{1}", (time / 60).ToString("00"), (time % 60).ToString("00"));
			yield return new WaitForSeconds(0.2f);
		}
	}
}
