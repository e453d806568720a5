/*
 * Pauses the game through GameManager when clicked during a replay, then shows the play sprite
 * while time scale is zero and the pause sprite otherwise.
 */
using UnityEngine;

public class ReplayPlayButton : MonoBehaviour
{
	public UISprite m_Play;
	
	public UISprite m_Pause;
	
	private void Start()
	{
		UpdateLabel();
	}
	
	private void OnClick()
	{
		if (ReplayManager.Instance.IsReplaying())
		{
			GameManager.Instance.pauseTimeScale();
		}
		UpdateLabel();
	}
	
	private void UpdateLabel()
	{
		bool active = GameManager.Instance.GetTimeScale() == 0;
		if (m_Play != null)
		{
			m_Play.enabled = active;
		}
		if (m_Pause != null)
		{
			m_Pause.enabled = !active;
		}
	}
}
