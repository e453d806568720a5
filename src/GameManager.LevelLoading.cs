/*
 * Drives one pass of level loading as a Unity coroutine on the game manager. When called with
 * scene index 0 and a pending level name, it either starts asset-bundle requests or awaits an
 * async scene load, then stops; a pending dynamic level id is loaded the same way. Otherwise it
 * clears both pending targets and runs the post-load steps for activeLevelData: music, replay
 * recording or playback, buff requests, camera clipping, the OnLevelLoaded event, the HUD and the
 * loading screen. isLoadingLevel is set on entry and every exit path clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Random = System.Random;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Handler shape taking the level type requested for loading.
    /// </summary>
    public delegate void LevelLoadRequested(LevelType levelToLoad);
    /// <summary>
    /// Handler shape taking the data of a level once it has loaded.
    /// </summary>
    public delegate void LevelLoaded(LevelData levelData);

    /// <summary>
    /// Plain holder for a gold amount and a rum amount, both starting at zero.
    /// </summary>
    public class PveLevelData
    {
        public int goldAmount = 0;
        public int rumAmount = 0;
    }
    public IEnumerator LoadLevelCoroutine(int sceneIndex)
    {
        isLoadingLevel = true;
        // Yielding once before reading Time.frameCount means CacheUpdateFrame records the frame
        // after the call, not the caller's frame.
        yield return null;
        CacheUpdateFrame = Time.frameCount;
        if (sceneIndex == 0)
        {
            if (levelToLoad != string.Empty)
            {
                // Unused assets are released and a garbage collection forced before the next level
                // is pulled in, so the outgoing level's assets can be freed first.
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
                if (BuildScenes.Instance.IsAssetBundleLevel(levelToLoad))
                {
                    currentAssetBundleLevel = levelToLoad;
                    var sharedAssetBundle = BuildScenes.Instance.GetSharedAssetBundleForLevel(levelToLoad);
                    // When the level names no shared bundle, the shared step is flagged as
                    // finished at once.
                    if (!string.IsNullOrEmpty(sharedAssetBundle))
                    {
                        sharedBundleLoaded = false;
                        var sharedAssetRequest = gameObject.AddComponent<AssetBundleRequest>();
                        sharedAssetRequest.Initialize(sharedAssetBundle);
                        sharedAssetRequest.OnLoaded += loadLevelBundle;
                        sharedAssetRequest.LoadBundleAsync();
                    }
                    else
                    {
                        sharedBundleLoaded = true;
                    }
                    // The level bundle request starts whether or not a shared request is in
                    // flight, so both load together; their OnLoaded callbacks, not this coroutine,
                    // carry the load forward.
                    var assetBundle = BuildScenes.Instance.GetAssetBundleForLevel(currentAssetBundleLevel);
                    assetRequest = gameObject.AddComponent<AssetBundleRequest>();
                    assetRequest.Initialize(assetBundle);
                    assetRequest.OnLoaded += loadSharedLevelBundle;
                    assetRequest.LoadBundleAsync();
                }
                else
                {
                    // An empty name marks a scene level; OnLevelLoaded and the loading-screen hide
                    // below only fire when this is empty.
                    currentAssetBundleLevel = string.Empty;
                    yield return Application.LoadLevelAsync(levelToLoad);
                }
                // Ends this call before the post-load steps below.
                isLoadingLevel = false;
                yield break;
            }
            else if (newDynamicLevelId > 0)
            {
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
                yield return Application.LoadLevelAsync(newDynamicLevelId);
                isLoadingLevel = false;
                yield break;
            }
        }

        // Reached when sceneIndex is not 0, or when it is 0 with nothing pending; clearing both
        // targets keeps a later call at index 0 from loading the same level again.
        levelToLoad = string.Empty;
        newDynamicLevelId = -1;

        if (activeLevelData != null)
        {
            if (sceneIndex == 0)
                MusicManager.sharedInstance.PlayMenuMusic();

            if (activeLevelData.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                // Returning to the player's own stronghold ends and uploads any recording, resets
                // the audio listener, and fetches immunity cooldowns, handing the reply to
                // SetCooldowns.
                ReplayManager.Instance.EndAndUploadRecording(false);
                InitializeAudioListener(false);
                NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/immunity_cooldown/" + GameManager.Instance.GetPlayerId(), null, SetCooldowns));
                // The raids made on the player while away are shown once home.
                RequestAttacks();

                var handler = onPlayerStrongholdLoaded;
                if (handler != null)
                    handler();
            }
            else if (activeLevelData.LevelType == LevelType.ENEMY_STRONGHOLD || activeLevelData.LevelType == LevelType.FRIEND_STRONGHOLD)
            {
                // Enemy and friend strongholds both get a fresh recording, but only an enemy
                // stronghold starts recording; the visited player's buffs are fetched when a
                // BuffManager exists and PlayerId is set.
                ReplayManager.Instance.NewRecording();
                if (activeLevelData.LevelType == LevelType.ENEMY_STRONGHOLD)
                    ReplayManager.Instance.StartRecording();
                if (BuffManager.Instance != null && !string.IsNullOrEmpty(activeLevelData.PlayerId))
                    BuffManager.Instance.RequestActiveBuffsForPlayer(activeLevelData.PlayerId);
            }
            else if (activeLevelData.LevelType == LevelType.REPLAY)
            {
                ReplayManager.Instance.Playback();
                if (BuffManager.Instance != null && !string.IsNullOrEmpty(activeLevelData.PlayerId))
                    BuffManager.Instance.RequestActiveBuffsForPlayer(activeLevelData.PlayerId);
            }
            _mainCamera = Camera.main;
            if (_mainCamera)
            {
                // Far planes beyond 5000 are pulled in to 500 with the near plane at 1; a camera
                // with a far plane of 3000, for example, keeps its settings.
                if (mainCamera.farClipPlane > 5000)
                {
                    _mainCamera.farClipPlane = 500;
                    _mainCamera.nearClipPlane = 1;
                }
            }

            // OnLevelLoaded fires here only for scene levels; a bundle level has a name in
            // currentAssetBundleLevel and is skipped.
            if (currentAssetBundleLevel == string.Empty)
            {
                if (OnLevelLoaded != null)
                    OnLevelLoaded(activeLevelData);
            }

            // At home the HUD is shown unless the map panel is the open in-game panel.
            if (activeLevelData.LevelType == LevelType.PLAYER_STRONGHOLD && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.MAP)
                GUIManager.Instance.ShowHUD();

            // hide loading screen
            if (sceneIndex != -1)
            {
                // Stronghold levels of every kind leave the loading screen up here; of the rest,
                // only MAP, REPLAY and an EVIL_PIRATE_CAMP with no PlayerName hide it, so other
                // types and a scene index of -1 keep it showing.
                if (activeLevelData.LevelType != LevelType.PLAYER_STRONGHOLD
                    && activeLevelData.LevelType != LevelType.ENEMY_STRONGHOLD
                    && activeLevelData.LevelType != LevelType.FRIEND_STRONGHOLD)
                {
                    if (activeLevelData.LevelType == LevelType.MAP)
                    {
                        GUIManager.Instance.HideLoadingScreen();
                    }
                    else if (activeLevelData.LevelType == LevelType.REPLAY)
                    {
                        GUIManager.Instance.HideLoadingScreen();
                    }
                    else if (activeLevelData.LevelType == LevelType.EVIL_PIRATE_CAMP && string.IsNullOrEmpty(activeLevelData.PlayerName))
                    {

                        GUIManager.Instance.HideLoadingScreen();
                    }
                }
            }
            isLoadingLevel = false;
        }
        else
        {
            // With no active level data, the loading screen is hidden only when no bundle level is
            // in progress.
            if (currentAssetBundleLevel == string.Empty)
            {
                GUIManager.Instance.HideLoadingScreen();
            }
            isLoadingLevel = false;
        }
    }
}
