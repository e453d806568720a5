/*
 * Turns a player's tap, or a call with a target object, into a squad placed in the attack's spawn
 * zone. Taps arrive through OnClick, which raycasts against the spawn-zone layer.
 * SpawnCrewToTarget instead snaps the drop point onto the zone's edge. Both paths end in
 * SpawnSquad, which places each planned member of a SquadBuilder, records it for replays, gathers
 * the members into a Squad and reports the used unit counts to UnitManager. CheckLeaderSpawning
 * runs once per planned member and uses alreadySpawnedLeader, which is reset when an attack
 * starts, so an assigned leader is announced at most once per attack.
 */
using UnityEngine;
using System.Collections.Generic;

public class Spawner : MonoBehaviour
{
    bool alreadySpawnedLeader = false;
    SquadBuilder builder;
    /// <summary>
    /// Counts how many units of each type the current SpawnSquad call used. It is cleared at the
    /// start of each call and handed to UnitManager.RemoveUnits at the end.
    /// </summary>
    Dictionary<UnitTypes, int> unitCountDict = new Dictionary<UnitTypes, int>(default(UnitTypeComparer));

    public static event System.Action onLeaderSpawned;

    void Awake ()
    {
        // Each subscription here has a matching removal in OnDestroy, so these static events stop
        // calling into the spawner once it is destroyed.
        onLeaderSpawned += PirateEventCreator.LeaderSpawned;
        GameManager.OnLevelLoaded              += OnLevelLoaded;
        TouchManager.onRelease          += OnClick;
        GameManager.onChangedFromVisitToAttack += HandleChangedFromVisitToAttack;
    }

	void OnDestroy ()
    {
        onLeaderSpawned -= PirateEventCreator.LeaderSpawned;
        GameManager.OnLevelLoaded -= OnLevelLoaded;
        TouchManager.onRelease -= OnClick;
        GameManager.onChangedFromVisitToAttack -= HandleChangedFromVisitToAttack;
    }
    
    void HandleChangedFromVisitToAttack ()
    {
        enabled = true;
        // Starting an attack lets CheckLeaderSpawning count a leader again.
        alreadySpawnedLeader = false;
    }
    
    public void OnLevelLoaded(LevelData pLevelData)
    {
        // Only enemy strongholds and pirate camps enable the spawner and reset the leader flag.
        // The other listed types disable it, and any level type not listed leaves both unchanged.
        if (pLevelData.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            enabled = false;
        }
        else if (pLevelData.LevelType == LevelType.FRIEND_STRONGHOLD)
        {
            enabled = false;
        }
        else if (pLevelData.LevelType == LevelType.MAP)
        {
            enabled = false;
        }
        else if (pLevelData.LevelType == LevelType.REPLAY)
        {
            enabled = false;
        }
        else if (pLevelData.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            enabled = true;
            alreadySpawnedLeader = false;
        }
        else if (pLevelData.LevelType == LevelType.EVIL_PIRATE_CAMP)
        {
            enabled = true;
            alreadySpawnedLeader = false;
        }
    }

	void OnClick(GameObject go)
	{
        if (!RtsCamera.instance || RtsCamera.instance.moving)
        {
            return;
        }

        if (!TutorialsManager.Instance.CanSpawnUnits())
        {
            return;
        }

        // ignore GUI hits
        if (TouchManager.Instance.TouchOnGUI) {
            return;
        }
        
        // get a new ray
        var releasePos = TouchManager.Instance.MousePosOnRelease;
        var mouseRay         = Camera.main.ScreenPointToRay(releasePos);
        int layerMask  = 0;
                
        // The mask holds only the SpawnZone layer's bit, so if that layer were 9 the mask would be
        // 1 << 9 = 512. The ray therefore ignores every other collider, and a tap outside the zone
        // returns here.
        layerMask = 1 << LayerMask.NameToLayer ("SpawnZone");
        RaycastHit hit;
        if (!Physics.Raycast (mouseRay, out hit, Mathf.Infinity, layerMask))
        {
            return;
        }
        
        if (builder == null)
        {
            // A builder is fetched from BattleControl only when none is cached. SpawnSquad also
            // replaces the cached builder with whichever builder it is given.
            builder = !BattleControl.Instance ?
                null : BattleControl.Instance.builder;
        }

        if (builder == null)
        {
            return;
        }

        var spawnedSquad = SpawnSquad(builder, hit.point);
        if (spawnedSquad)
        {
            // A tap always reports a "GROUND" deployment, because the ray can only hit the zone
            // itself.
            PirateEventCreator.CardDeployment(spawnedSquad.m_CardName.ToString(),
                PirateEventCreator.CardAction.DEPLOYED.ToString(), "GROUND");
            spawnedSquad.m_IsLfSquad = false;
        }
	}

    public Squad SpawnCrewToTarget(SquadBuilder sb, GameObject target)
    {
        if (!SpawnZone.instance)
        {
            return null;
        }

        if (!TutorialsManager.Instance.CanSpawnUnits())
        {
            return null;
        }
        
        // Starts from the touch manager's last hit point. A Building or soldier target replaces it
        // with that object's position, and the building takes precedence when the target has both.
        var releasePos = TouchManager.Instance.HitData.point;

        var b = !target ? null : target.GetComponent<Building>();
        var u = !target ? null : target.GetComponent<BaseSoldierAI>();

        if (b != null)
        {
            releasePos = b.cachedTransform.position;
            PirateEventCreator.CardDeployment(sb.squadCardName.ToString(),
                PirateEventCreator.CardAction.DEPLOYED.ToString(), b.buildingType.ToString());
        }
        else if (u != null)
        {
            releasePos = u.cachedTransform.position;
            PirateEventCreator.CardDeployment(sb.squadCardName.ToString(),
                PirateEventCreator.CardAction.DEPLOYED.ToString(), u.unitType.ToString());
        }
        else
        {
            PirateEventCreator.CardDeployment(sb.squadCardName.ToString(),
                PirateEventCreator.CardAction.DEPLOYED.ToString(), "GROUND");
        }

        // Check Crew dropping on spawnZone edge.
        var fixedPoint = SpawnZone.instance.PointOnEdge(releasePos);
        // The point is always moved onto the nearest zone edge, even if it already lay inside. A
        // result equal to Vector3.zero is treated as no edge found, and the zone's own position is
        // used instead.
        if (fixedPoint.Compare(Vector3.zero))
        {
            fixedPoint = SpawnZone.instance.cachedTransform.position;
        }

        var s = SpawnSquad(sb, fixedPoint);
        
        return s;
    }
    
    Squad SpawnSquad(SquadBuilder sb, Vector3 spawnPos)
    {
        // Without a squad manager, after a retreat order, or while the tutorial blocks spawning,
        // the method returns null and places nothing.
        if (!SquadManager.Instance) {
            return null;
        }
        
        if (SquadManager.Instance.RetreatOrderGiven) {
            return null;
        }

        if (TutorialsManager.Instance && !TutorialsManager.Instance.CanSpawnUnits()) {
            return null;
        }

        if (builder != sb)
        {
            builder = sb;
        }

        if (builder == null || builder.m_SquadPlanDict.Count < 1)
        {
            return null;
        }

        // At the crew limit the player sees the localized error and nothing is placed.
        if (!SquadManager.Instance.CanSpawnSquad())
        {
            string errStr = Language.Get("ERROR_CREW_LIMIT", "Errors");
            if (GUIManager.Instance)
            {
                GUIManager.Instance.ShowImportantMessage(errStr);
            }
            return null;
        }

        UnitTypes unit = UnitTypes.LAST_ITEM;
        GameObject gameObj = null;
        // Members join the builder's pending squad if it has one. Otherwise a new Squad is created
        // when the first member is placed.
        Squad spawnedSquad = builder.m_Squad;
        unitCountDict.Clear();
        foreach (var objAndUnitPair in builder.m_SquadPlanDict)
        {
            unit = objAndUnitPair.Value;
            if (UnitManager.Instance)
            {
                // This must run before CheckLeaderSpawning, which reads UnitManager.SelectedUnit
                // to decide what to count.
                UnitManager.Instance.SelectedUnit = unit;
            }
            
            // Counting happens before the null-object check, so an entry whose object is gone is
            // still counted and still passes through CheckLeaderSpawning.
            if (unitCountDict.ContainsKey(unit))
            {
                unitCountDict[unit] = unitCountDict[unit] + 1;
            }
            else
            {
                unitCountDict.Add(unit, 1);
            }

            // The true/false result is ignored here. It only decides whether the leader event
            // fires and whether RaidManager's spawned count grows.
            CheckLeaderSpawning();

            gameObj = objAndUnitPair.Key;
            
            if (!gameObj)
            {
                continue;
            }
            
            var unitAI = gameObj.GetComponent<SquadMemberAI>();
            
            var dist = Vector3.zero;
            var finalPos = spawnPos;
            // Zeppelins are special because they are meant to be "air borne" first.
            // So instead, try to spawn zeppelins symmetrically away from the spawnPos
            // (the middle crew is extra, cause it includes avater).
            if (unit == UnitTypes.ZEPPELIN || unit == UnitTypes.SAPPER)
            {
                // Air units start 4 units above the spawn point and step sideways until a sphere
                // of radius 1.5 there overlaps nothing. The offsets tried are x = 0, +1.6, -1.6,
                // +3.2, -3.2 and so on. After 50 rounds the current offset is used as it stands.
                dist.y = 4f;
                for (int i = 50; i > 0 && Physics.CheckSphere(spawnPos + dist, 1.5f); --i)
                {
                    dist.x = Mathf.Abs(dist.x) + 1.6f;
                    if (Physics.CheckSphere(spawnPos + dist, 1.5f))
                    {
                        dist.x = -dist.x;
                    }
                    else
                    {
                        break;
                    }
                }
                finalPos = spawnPos + dist;
            }
            else
            {
                // Ground units scatter up to 1.5 units along x and z. A point that leaves the zone
                // polygon is pulled back to its nearest edge, or to the zone's position when that
                // lookup gives zero.
                dist.x = Random.Range(-1.5f, 1.5f);
                dist.z = Random.Range(-1.5f, 1.5f);
                finalPos = spawnPos + dist;
                
                if (SpawnZone.instance && !SpawnZone.instance.IsPointInside(finalPos))
                {
                    // Fix position
                    finalPos = SpawnZone.instance.PointOnEdge(finalPos);
                    if (finalPos.Compare(Vector3.zero))
                    {
                        finalPos = SpawnZone.instance.cachedTransform.position;
                    }
                }
            }

            gameObj.transform.position = finalPos;
            // Rotate adds 180 degrees about the vertical axis to the object's current rotation; it
            // does not set an absolute heading.
            gameObj.transform.Rotate(0f, 180f, 0f);
            if (ReplayManager.Instance && ReplayManager.Instance.IsRecording())
            {
                // The replay stores the stats the unit spawns with. The defaults of 2.5 speed and
                // 400 hitpoints are kept only when no LeaderManager exists. Ordinary units use
                // their upgrade bonuses and their own AI values, and leaders use LeaderManager's
                // values.
                int addtionalDamage = 0;
                int addtionalHitpoint = 0;
                float speed = 2.5f;
                int hitpoint = 400;
                if (LeaderManager.Instance && !LeaderManager.Instance.UnitIsLeader(unit))
                {
                    Dictionary<UnitTypes, Dictionary<UpgradeType, int>> unitUpgrades = !UnitManager.Instance ? null : UnitManager.Instance.PlayerUpgrades;
                    if (unitUpgrades != null && unitUpgrades.ContainsKey(unit))
                    {
                        if (unitUpgrades[unit].ContainsKey(UpgradeType.Damage))
                        {
                            addtionalDamage = unitUpgrades[unit][UpgradeType.Damage];
                        }
                        if (unitUpgrades[unit].ContainsKey(UpgradeType.Hitpoints))
                        {
                            addtionalHitpoint = unitUpgrades[unit][UpgradeType.Hitpoints];
                        }
                    }
                    speed = unitAI.walkSpeed;
                    hitpoint = unitAI.m_iHitpoints;
                } 
                else if(LeaderManager.Instance)
                {
                    addtionalDamage = LeaderManager.Instance.Leader_Points_Damage;
                    addtionalHitpoint = LeaderManager.Instance.Leader_Points_Hitpoints;
                    speed = LeaderManager.Instance.Leader_Speed;
                    hitpoint = LeaderManager.Instance.Leader_Hitpoints;
                }
                ReplayManager.Instance.RecordEvent(new SpawnUnitEvent(gameObj, unit, true, addtionalHitpoint, addtionalDamage, speed, hitpoint, gameObj.transform.position, gameObj.transform.rotation));
            }
            gameObj.SetActive(true);
            
            if (spawnedSquad == null)
            {
                spawnedSquad = new GameObject("Squad").AddComponent<Squad>();
                // The search range comes from BattleControl's current range, or 5 when
                // BattleControl is absent.
                spawnedSquad.userTargetSearchRange = !BattleControl.Instance ?
                    5.0f :
                    BattleControl.Instance.currentRange;
            }
            
            spawnedSquad.AddMember(unitAI, true);
            
            // Runs inside the loop, once per placed member, each time with the same squad.
            if (builder.onSquadSpawned != null)
            {
                builder.onSquadSpawned(spawnedSquad);
            }
        }

        // True when the current level belongs to a player other than the local one.
        var replay = GameManager.Instance != null && GameManager.Instance.CurrentLevel.PlayerId != GameManager.Instance.GetPlayerId();

        if (UnitManager.Instance)
        {
            UnitManager.Instance.RemoveUnits(unitCountDict, replay);
        }

        if (spawnedSquad != null && spawnedSquad.GetMemberCount() > 0)
        {
            if (SquadManager.Instance)
            {
                SquadManager.Instance.ClearSelection();
                SquadManager.Instance.AddSquad(spawnedSquad);
            }
            // Clearing the pending squad makes the next spawn start a fresh Squad instead of
            // adding to this one.
            builder.m_Squad = null;
            spawnedSquad.m_CardName = builder.squadCardName;
            spawnedSquad.OnSpawn();
            spawnedSquad.MergeChildren();
        }

        // The builder is reset even when nothing was placed. The returned squad may be null or
        // have no members.
        builder.Reset(false);
        if (SquadManager.Instance)
        {
            SquadManager.Instance.cancelTouch = true;
        }
        if (RaidManager.Instance)
        {
            RaidManager.Instance.BulletTime(false);
        }
        return spawnedSquad;
	}
    
    bool CheckLeaderSpawning()
    {
        // For an ordinary unit, returns false when none of that type is left. For a leader type,
        // the assigned leader is counted, and a second leader in the same attack returns false. If
        // no leader is assigned, so Leader still has its default value, the generic type is
        // counted every time.
        var selectedUnit = UnitManager.Instance.SelectedUnit;
        if (!LeaderManager.IsLeader(selectedUnit))
        {
            if (UnitManager.Instance.GetUnitCountByType(selectedUnit) <= 0)
            {
                return false;
            }
        }
        else
        {
            if (LeaderManager.Instance.Leader != default(UnitTypes))
            {
                selectedUnit = LeaderManager.Instance.Leader;
                if (alreadySpawnedLeader)
                {
                    return false;
                }
                alreadySpawnedLeader = true;
            }
        }
        
        if (LeaderManager.IsLeader(selectedUnit) && onLeaderSpawned != null) {
            onLeaderSpawned();
        }
        
        RaidManager.Instance.IncreaseSpawnedUnit(selectedUnit);
        return true;
    }
}
