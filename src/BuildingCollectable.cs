/*
 * A building that cannot be attacked and ignores press and release input. Outside the player
 * stronghold it checks its placement on start; inside, it cannot be moved. A valid placement
 * commits it, and a collectable at level 0 or below is finished at once through StartUpgrade,
 * which gives it a zero-length construction time.
 */
using System;
using UnityEngine;

public class BuildingCollectable : Building
{
    public override void Start()
    {
        base.Start();
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
        {
            this.CheckPlacement();
        }
        else
        {
            // With canMove false, PlaceBuilding returns immediately.
            this.canMove = false;
        }
    }

    public override bool Attackable(bool ignoreWalls = false)
    {
        return false;
    }

    public override void PlaceBuilding(bool snapToGrid, bool fromServer)
    {
        if (!this.canMove)
        {
            return;
        }
        // Placement proceeds only for a building that is currently being moved.
        if (BuildingManager.Instance == null || !BuildingManager.Instance.IsBuildingBeingMoved(this))
        {
            return;
        }
        // flag is set when StartUpgrade is called; for a buildable collectable that call already
        // runs UpdateData, so the later call is skipped.
        bool flag = false;
        if (this.CanPlace())
        {
            this.buildingStarted = true;
            BuildingManager.Instance.RemoveFromMovedBuilding(this);
            if (this.Level <= 0)
            {
                if (fromServer)
                {
                    // The construction sound plays only for placements that come from the server,
                    // with linear rolloff between 15 and 50.
                    AudioManager.sharedInstance.PlaySound(this.constructionSound, this.cachedGameObject, AudioRolloffMode.Linear, 15f, 50f);
                }
                flag = true;
                this.StartUpgrade(false);
            }
            this.Placed = true;
            BuildingManager.Instance.buildingInvalidPlacement = false;
            BuildingManager.Instance.buildingHasBeenMoved = false;
        }
        // An invalid placement still reaches UpdateData with the requested snapping.
        if (!flag)
        {
            this.UpdateData(snapToGrid, false);
        }
        if (this.ConstructionHighlight != null)
        {
            UnityEngine.Object.Destroy(this.ConstructionHighlight);
        }
    }

    protected override void StartUpgrade(bool scaffold)
    {
        if (!this.buildable)
        {
            return;
        }
        // Sets both construction times to the current UTC time and BuildingTime to zero, so the
        // construction window has no length.
        this.m_bUpgrading = false;
        this.m_bConstructing = false;
        // Walls never get scaffolds.
        if (scaffold && this.buildingClass != eBuildingClass.WALL)
        {
            this.CreateScaffolds();
        }
        DateTime dateTime = NetworkManager.GetCurrentUTCTime();
        this.ConstructionReady = dateTime;
        this.ConstructionStarted = dateTime;
        this.BuildingTime = 0f;
        this.UpdateData(true, false);
    }

    public override void OnPress()
    {
    }

    public override void OnRelease()
    {
    }
}
