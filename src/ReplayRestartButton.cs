using UnityEngine;

public class ReplayRestartButton : MonoBehaviour
{
  /// <summary>
  /// Restarting only applies while a replay is playing.
  /// </summary>
  void OnClick()
  {
    if (ReplayManager.Instance.IsReplayPlaying())
    {
      ReplayManager.Instance.RestartReplay();
    }
  }
}
