/*
 * In the player's stronghold, a building that produces a resource over time, stores it up to its
 * storage space and offers it for collection. On each Update, once the current UTC time reaches
 * ItemGenNextTime, it works out the seconds since then, moves the next time one second ahead,
 * saves, and adds production capped at storage. When the stored amount reaches 6.5% of storage, no
 * main tutorial is left and no collectible is shown, it places a collectible icon above the
 * building. A buff particle, loaded on first use, plays while GetBuff is above 1. Subclasses
 * change GetBuff and GetCollectibleType.
 */
using System;
using UnityEngine;

public class ResourceBuilding : Building
{
  public string buffParticleName;
  protected bool indicatorDisplayed = false;
  protected GameObject collectible;
  protected CollectResource collectibleScript;

  protected ParticleSystem _buffParticle;
  /// <summary>
  /// If the resource fails to load, the field stays null and loading is tried again on every
  /// access.
  /// </summary>
  private ParticleSystem buffParticle
  {
    get
    {
      if (!this._buffParticle)
      {
        this.LoadBuffParticle();
      }
      return this._buffParticle;
    }
  }

  private void LoadBuffParticle() {
    UnityEngine.Object res = Resources.Load(this.buffParticleName);
    if (!!res) {
      var obj = UnityEngine.Object.Instantiate(res) as GameObject;
      Transform buffTransform = obj.transform;
      // The effect is attached at the building's origin with no rotation.
      buffTransform.parent = this.cachedTransform;
      buffTransform.localPosition = Vector3.zero;
      buffTransform.localRotation = Quaternion.identity;
      this._buffParticle = obj.GetComponentInChildren<ParticleSystem>();
    }
  }
  
  public override void Start()
  {
    base.Start();
    indicatorDisplayed = false;
  }

  public override void OnDestroy()
  {
    base.OnDestroy();

    RemoveCollectible();
  }

  protected void RemoveCollectible()
  {
    if (collectible)
      Destroy(collectible);

    collectible = null;
    collectibleScript = null;
  }

  protected override void Update()
  {
    base.Update();

    // Outside the stronghold there is no buff effect and no production.
    if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
      return;

    if (this.buffParticle) {
      var buffMultiplier = GetBuff();
      // For example, a buff of 1.5 plays the effect and a buff of 1.0 stops it.
      if (buffMultiplier > 1) {
        if (!this.buffParticle.isPlaying) this.buffParticle.Play();
      } else {
        if (this.buffParticle.isPlaying) this.buffParticle.Stop();
      }
    }

    if (Data == null)
      return;

    // Resource producing code
    if (BuildingManager.Instance.IsBuildingBeingMoved(this) == false && Upgrading == false && NetworkManager.GetCurrentUTCTime() >= Data.ItemGenNextTime)
    {
      // Read before ItemGenNextTime moves, because the elapsed time is measured from the old
      // value.
      float seconds = GetElapsedSeconds();

      // Increase resource amount per second starting the next second
      Data.ItemGenNextTime = NetworkManager.GetCurrentUTCTime().AddSeconds(1);
      
      // Make sure we save everything
      UpdateData();

      // Calculate resource amount
      if (Data.ItemAmount <= Data.ItemStorageSpace)
      {
        // For example, a rate of 3600 per hour gives 1 per second, so 4.4 seconds adds 4.4 with no
        // buff, never exceeding storage.
        Data.ItemAmount = Mathf.Min(Data.ItemAmount + CalculateUncollectedResources(seconds, true), Data.ItemStorageSpace);
          
        // If we don't have a collectible, and we have at least 6.5% of the total storage space (10k of 150k), show the collectible..
        // ..but don't show it if the player is in the middle of a tutorial.
        if (collectible == null && CanShowCollectible())
        {
          // The point 3.5 units above the building is projected to screen space for the UI icon.
          Vector3 pos = cachedTransform.position; pos.y += 3.5f;
          pos = ToolKit.GetPositionOnScreen(pos);
          collectible = GUIManager.Instance.AddCollectable(pos);
          if (collectible != null)
          {
            collectibleScript = collectible.GetComponent<CollectResource>();
            if (collectibleScript != null)
            {
              collectibleScript.OwnerBuilding = this;
              collectibleScript.Setup(GetCollectibleType());
            }
            else
            {
              // A collectible without a CollectResource component is destroyed at once.
              RemoveCollectible();
            }
          }
        }
      }
    }
  }

  private bool CanShowCollectible()
  {
    if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
    {
      return false;
    }
    // With 150000 storage, the threshold is 9750.
    return Data.ItemAmount >= (Data.ItemStorageSpace * 0.065F) && collectible == null;                       // 10,000 of 150,000
  }

  internal bool HasUncollectedResourcesToShowCollectible()
  {
    // Same threshold, but without the tutorial and existing-collectible checks.
    return Data.ItemAmount >= (Data.ItemStorageSpace * 0.065F);
  }

  public float GetUncollectedResourceAmount()
  {
    float seconds = GetElapsedSeconds();
    // An estimate without the buff, measured like production from ItemGenNextTime.
    return CalculateUncollectedResources(seconds, false);
  }

  private float CalculateUncollectedResources(float time, bool withBuff)
  {
    if (BuildingManager.Instance == null)
    {
      return 0f;
    }
    // The production speed is treated as an hourly rate and divided by 3600 to get a per-second
    // rate.
    float multiplier = BuildingManager.Instance.GetResourceProductionSpeed(this.buildingType, Level) / 60f / 60f;
    
    if (withBuff) {
      var buff = this.GetBuff();
      multiplier = multiplier * buff;
    }
    return time * multiplier;
  }

  protected virtual float GetBuff() {
    return 1.0f;
  }

  private float GetElapsedSeconds()
  {
    // Get seconds between timestamps
    TimeSpan diff = NetworkManager.GetCurrentUTCTime() - Data.ItemGenNextTime;
    // The extra second covers the second already passed when ItemGenNextTime was set; for example,
    // 3.4 seconds past gives 4.4.
    float seconds = (float)diff.TotalSeconds + 1;
    return seconds;
  }

  protected virtual CollectibleType GetCollectibleType()
  {
    return CollectibleType.Gold;
  }

  protected override void StartUpgrade(bool free)
  {
    // A building that is not buildable skips the base upgrade entirely.
    if (!buildable) return;

    base.StartUpgrade(free);
  }

  public override float GetValueMin()
  {
    return 0.0f;
  }

  public override float GetValueMax()
  {
    // Together with GetValueMin and GetValueCurrent, reports a range from 0 to the storage space,
    // with the stored amount as its current value.
    return Data.ItemStorageSpace;
  }

  public override float GetValueCurrent()
  {
    return Data.ItemAmount;
  }
}
