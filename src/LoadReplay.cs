/*
 * Starts playback of a stored battle replay when clicked. With no replay ID, it plays whatever
 * replay data ReplayManager already holds. With an ID, it plays at once if that replay is present;
 * otherwise it fetches the replay and polls every quarter second for about ten seconds before
 * starting. Awake removes the object when it is set to require replay data and none exists.
 */
using System.Collections;
using UnityEngine;

public class LoadReplay : MonoBehaviour
{
  public string ReplayId = string.Empty;
  public string UserId;
  public int sceneID = 2;
  public bool SuicideIfNoReplay;
  /// <summary>
  /// Prevents a second fetch and polling coroutine from starting while one is running.
  /// </summary>
  private bool m_WaitingReplay;

  private void Awake()
  {
    if (!this.SuicideIfNoReplay || ReplayManager.Instance.ReplayDataExists())
      return;
    Object.Destroy((Object) this.gameObject);
  }

  private void OnClick() {
    if (string.IsNullOrEmpty(this.ReplayId)) {
      if (!ReplayManager.Instance.ReplayDataExists()) {
        Debug.LogError(this.name + ".OnClick() Can't show replay: Replay not loaded and no replay id given!");
      }else
        StartReplay();

    } else if (!ReplayManager.Instance.HasReplayFor(this.ReplayId)) {
      if (this.m_WaitingReplay) {
        Debug.LogError(this.name + ".OnClick() Already waiting for replay to load!");
      }
      else {
        ReplayManager.Instance.FetchReplay(this.ReplayId);
        this.StartCoroutine(this.WaitForReplay());
      }
    } else
      StartReplay();
  }

  private IEnumerator WaitForReplay()
  {
    m_WaitingReplay = true;
    float StartTime = Time.time;
    while (!ReplayManager.Instance.ReplayDataExists())
    {
      // With checks every 0.25 s, the loop gives up on the first check more than 10 s after it
      // started.
      if ((double) Time.time - (double) StartTime > 10.0)
      {
        Debug.LogError(this.name + ".WaitForReplay() Timeout!");
        break;
      }
      yield return (object) new WaitForSeconds(0.25f);
    }
    this.m_WaitingReplay = false;
    // Checked again after the loop, so data that arrived right at the timeout still starts
    // playback.
    if (ReplayManager.Instance.ReplayDataExists())
      this.StartReplay();
  }

  private void StartReplay() {
    if (!ReplayManager.Instance.ReplayDataExists()) {
      Debug.LogError(this.name + ".StartReplay() Can't start, Replay not loaded");
    }else {
      GUIManager.Instance.HideIndicators();
      GUIManager.Instance.HideHUD();
      GUIManager.Instance.HideCurrentInGamePanel();
      GUIManager.Instance.ShowLoadingScreen();
      // User IDs shorter than two characters fall back to the local player.
      if (string.IsNullOrEmpty(this.UserId) || this.UserId.Length < 2)
        this.UserId = GameManager.Instance.GetPlayerId();
      string scene = ReplayManager.Instance.GetReplaySceneName();
      // A non-empty replay scene name replaces sceneID with that scene's build index. Otherwise
      // the default 2 or the inspector value is used.
      if (scene != string.Empty)
        this.sceneID = BuildScenes.Instance.GetIndexOfLevel(scene);
      GameManager.Instance.LoadLevel(this.sceneID, LevelType.REPLAY, this.UserId, string.Empty, string.Empty);
    }
  }
}
