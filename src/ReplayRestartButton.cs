/*
 * On click, stops the replay if one is playing; otherwise does nothing.
 */
using UnityEngine;

public class ReplayRestartButton : MonoBehaviour
{
  void OnClick()
  {
    if (ReplayManager.Instance.IsReplaying())
    {
      ReplayManager.Instance.StopPlaying();
    }
  }
}
