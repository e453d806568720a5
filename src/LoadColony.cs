/*
 * Starts an attack on a map colony camp when clicked. On Start, if the spawn's level comes from
 * asset bundles, it queues any uncached bundles for medium or hard difficulty and relabels the
 * button. A click then opens a download dialog, and the scene loads only when that dialog closes
 * with the download done; with nothing queued, the click loads at once. The load refuses to run
 * with an empty battle deck. Otherwise it hides the interface, loads the camp level, records the
 * attacked colony and passes linked spawns' unique IDs on as new map sections.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadColony 
  : MonoBehaviour
{
  public string colonyID = string.Empty;

  public int colonySceneID = -1;

  public string colonySceneString = string.Empty;

  public eColonyDifficulty sceneDifficulty;

  public string targetName;

  /// <summary>
  /// The spawn supplies the level name, difficulty and unlock list. Start reads it without a null
  /// check, so it must be assigned.
  /// </summary>
  public MapVillageSpawn m_MVS;

  /// <summary>
  /// Holds only requests for bundles that are not cached yet. A non-empty list routes clicks
  /// through the download dialog instead of loading.
  /// </summary>
  private List<AssetBundleRequest> m_requests = new List<AssetBundleRequest>();

  private void Start()
  {
    if (!BuildScenes.Instance.IsAssetBundleLevel(m_MVS.levelName))
      return;
    HandleAssetBundles();
  }

  /// <summary>
  /// Returns true only when the bundle is already cached; the temporary request component is then
  /// destroyed. An uncached bundle keeps its component on this object and is queued. An empty name
  /// returns false and queues nothing.
  /// </summary>
  private bool RequestBundle(string name)
  {
    if (string.IsNullOrEmpty(name))
      return false;
    AssetBundleRequest assetBundleRequest = this.gameObject.AddComponent<AssetBundleRequest>();
    assetBundleRequest.Initialize(name);
    if (!assetBundleRequest.IsCached())
    {
      m_requests.Add(assetBundleRequest);
      return false;
    }
    GameObject.Destroy((UnityEngine.Object) assetBundleRequest);
    return true;
  }

  private void HandleAssetBundles()
  {
    // Difficulty 1 needs the medium bundles and 2 the hard ones. Any other value requests nothing,
    // so m_requests stays empty and the button keeps its look.
    if (m_MVS.Difficulty == 1)
    {
      RequestBundle("medium_shared");
      RequestBundle("medium_scenes");
    }
    else if (m_MVS.Difficulty == 2)
    {
      RequestBundle("hard_shared");
      RequestBundle("hard_scenes");
    }
    if (m_requests.Count <= 0)
      return;
    ChangeButton(true);
  }

  private void ChangeButton(bool state)
  {
    // Renames the first child sprite and replaces the first child label's text to mark the button
    // as needing a download.
    UISprite componentInChildren1 = this.GetComponentInChildren<UISprite>();
    if (componentInChildren1 != null)
      componentInChildren1.name = "upgrade_button_red";
    UILabel componentInChildren2 = this.GetComponentInChildren<UILabel>();
    if (!(bool) (UnityEngine.Object) componentInChildren2)
      return;
    componentInChildren2.text = Language.Get("MAP_ATTACK_BUTTON", "Text");
  }

  private void OnClick() {
    // With downloads pending, the click only opens the dialog, and the scene loads later from
    // OnDownloadDialogClose.
    if (m_requests.Count > 0) {
      this.RequestBundles();
      return;
    }

    this.TransitionInSceneImp();
  }

  private void RequestBundles()
  {
    DownloadDialog downloadDialog = GUIManager.Instance.ShowDownloadDialog();
    if (downloadDialog == null)
      return;
    downloadDialog.OnClose += new System.Action<DownloadDialog>(this.OnDownloadDialogClose);
    for (int i = 0; i < m_requests.Count; ++i)
    {
      // A queued component that was destroyed meanwhile compares equal to null and is skipped.
      if (m_requests[i] != null)
        downloadDialog.AddRequest(m_requests[i]);
    }
  }

  private void OnDownloadDialogClose(DownloadDialog dialog)
  {
    // The handler is removed on every close, so repeated clicks don't stack handlers. Only a
    // finished download goes on to load.
    dialog.OnClose -= new System.Action<DownloadDialog>(this.OnDownloadDialogClose);
    if (!dialog.isDone)
      return;
    this.TransitionInSceneImp();
  }

  private void TransitionInSceneImp() {
    // If any of the three managers is missing, the method returns without showing anything.
    if (!(bool)(UnityEngine.Object)GameManager.Instance || !(bool)(UnityEngine.Object)RaidManager.Instance || !(bool)(UnityEngine.Object)GUIManager.Instance)
      return;
    PirateEventCreator.PreviousLevelName = GameManager.Instance.CurrentLevel.PlayerName;
    PirateEventCreator.LevelLoadingPoint = PirateEventCreator.LoadingPoint.PRE;
    string empty = string.Empty;
    RaidManager.Instance._attackType = RaidManager.AttackType.REGULAR_PVP_BATTLE;
    // An empty battle deck blocks the attack; the localized error is shown only if its text is
    // non-empty.
    if (CardManager.BattleDeck.Count <= 0)
    {
      empty = Language.Get("ERROR_NEED_UNITS", "Errors");
      if (empty.Length > 0)
        GUIManager.Instance.ShowImportantMessage(empty);
    }
    else{
      PirateEventCreator.FirstTimeExperience(34);

      GUIManager.Instance.HideIndicators();
      GUIManager.Instance.HideHUD();
      GUIManager.Instance.HideCurrentInGamePanel();
      GUIManager.Instance.ShowLoadingScreen();
      // Records the spawn object's name, or an empty string when no spawn is set.
      PirateEventCreator.LastLoadedEvilPirateLevel(!((UnityEngine.Object) m_MVS != (UnityEngine.Object) null) ? string.Empty : m_MVS.name);
      if ((bool) (UnityEngine.Object) TutorialsManager.Instance)
        TutorialsManager.Instance.currentPvELevelID = this.colonyID;
      if (this.colonySceneID == -1)
        GameManager.Instance.LoadLevel(m_MVS.levelName, LevelType.EVIL_PIRATE_CAMP, string.Empty, targetName);
      else
        GameManager.Instance.LoadLevel(m_MVS.levelName, LevelType.EVIL_PIRATE_CAMP, string.Empty, targetName);
      PirateEventCreator.PreviousLevelName = targetName;
      RaidManager.Instance.SetColonyIdAttacking(colonyID);
      // Collects UniqueIDString from each unlock-map object that has a MapVillageSpawn, skipping
      // missing or destroyed entries.
      if ((UnityEngine.Object) m_MVS != (UnityEngine.Object) null)
      {
        List<string> unlock = new List<string>(m_MVS.UnlockMaps.Count);
        MapVillageSpawn mapVillageSpawn = null;

        foreach (GameObject go in m_MVS.UnlockMaps) {
          if (!(bool) (UnityEngine.Object) go)
            continue;
          mapVillageSpawn = go.GetComponent<MapVillageSpawn>();
          if ((UnityEngine.Object) mapVillageSpawn != (UnityEngine.Object) null)
            unlock.Add(mapVillageSpawn.UniqueIDString);
        }
        GameManager.Instance.SetMapNewSectionIds(unlock);
      }
    }
  }
}
