/*
 * The label shows the game time scale as "X" plus its value; a click raises the scale only while a
 * replay runs, then refreshes the label.
 */
using UnityEngine;

public class ReplaySpeedButton : MonoBehaviour
{
  public UILabel m_SpeedLabel = null;

	// Use this for initialization
	void Start ()
	{
    UpdateLabel();
	}

  void OnClick()
  {
    if (ReplayManager.Instance.IsReplaying())
    {
      GameManager.Instance.increaseTimeScale();
    }
    UpdateLabel();
  }

  public void UpdateLabel()
  {
    // A time scale of 0 shows backupTimeScale instead, so the label never reads X0.
    m_SpeedLabel.text = "X" + (GameManager.Instance.GetTimeScale() > 0 ? GameManager.Instance.GetTimeScale() : GameManager.Instance.backupTimeScale);
  }
}
