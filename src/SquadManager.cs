/*
 * Keeps a single persistent registry of the player's squads, which squads are selected, and a pool
 * of colors lent to squads and attack groups. Touch presses and releases arrive through
 * TouchManager events; a release that survives the filters becomes a user target for every
 * selected squad. Building and unit deaths arrive as events too, and each one sends every tracked
 * squad's targets through a revalidation pass that can trigger a new path. Retreat flips a
 * one-shot flag, orders squads back, and runs a coroutine that asks RaidManager to end the battle
 * once squads are ready or a timeout passes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SquadManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to reach Awake; any later copy destroys its own GameObject.
    /// </summary>
    private static SquadManager s_Instance;
    /// <summary>
    /// Squads registered through AddSquad; these get colors, can be selected, and raise the spawn
    /// and remove events.
    /// </summary>
    private List<Squad> m_Squads = new List<Squad>(MAX_SQUADS);
    /// <summary>
    /// Squads added through AddDynamicSquad; they only take part in target revalidation and get no
    /// color, selection or events.
    /// </summary>
    private List<Squad> m_DynamicSquads = new List<Squad>();
    /// <summary>
    /// Current selection; SelectSquad keeps at most one entry, while SelectSquads can fill it with
    /// many.
    /// </summary>
    private List<Squad> m_SelectedSquads = new List<Squad>(MAX_SQUADS);
    /// <summary>
    /// Static initializers run before instance field initializers, so the list capacities above see
    /// this value.
    /// </summary>
    public static int MAX_SQUADS = 4;
    public bool m_LeaderUseSkill;
    public List<UnityEngine.Color> SquadColors;
    public List<UnityEngine.Color> GroupColors;
    /// <summary>
    /// Each entry pairs a color with its current owner; a null owner marks a free slot. Entries are
    /// replaced, never mutated, when ownership changes.
    /// </summary>
    private List<Tuple<UnityEngine.Color, Squad>> m_SquadColorSlots;
    private List<Tuple<UnityEngine.Color, AttackGroup>> m_GroupColorSlots;
    private SquadMemberAI m_Leader;
    /// <summary>
    /// Stops Retreat from running twice until ClearRetreat resets it.
    /// </summary>
    private bool m_RetreatOrderGiven;
    /// <summary>
    /// Absolute Time.time deadline read by WaitForExtraction.
    /// </summary>
    private float m_RetreatTimeout;
    private bool m_LeaderSpawned;
    /// <summary>
    /// Raised from the IsLeaderSpawned setter, before the stored flag changes.
    /// </summary>
    public static System.Action onLeaderSpawned;
    public static System.Action onLeaderDied;
    public UnityEngine.Color DefensiveSquadColor = UnityEngine.Color.red;
    public static System.Action SquadSpawned;
    public static System.Action SquadRemoved;
    /// <summary>
    /// True between a press that began while the camera was still and the matching release. Camera
    /// movement in LateUpdate, or cancelTouch, clears it.
    /// </summary>
    private bool m_TouchPending;
    /// <summary>
    /// Any assigned value, true or false, cancels the pending touch.
    /// </summary>
    public bool cancelTouch
    {
        set { m_TouchPending = false; }
    }

    public static SquadManager Instance
    {
        get { return s_Instance; }
    }

    /// <summary>
    /// Returns false for a duplicate so Awake skips event registration on the copy that is being
    /// destroyed.
    /// </summary>
    bool InitSingleton()
    {
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return false;
        }

        ToolKit.DontDestroyOnLoad(gameObject);
        s_Instance = this;
        return true;
    }

    public SquadMemberAI GetLeader()
    {
        return m_Leader;
    }

    /// <summary>
    /// A null leader clears the spawned flag, raising onLeaderDied only if it was set. A non-null
    /// member that is not a leader updates m_Leader but leaves the flag unchanged. The checks
    /// against the current flag keep the events from firing twice in a row.
    /// </summary>
    public void SetLeader(SquadMemberAI leader)
    {
        m_Leader = leader;

        if (m_Leader == null)
        {
            if (IsLeaderSpawned)
                IsLeaderSpawned = false;

            return;
        }

        if (leader.IsLeader() && !IsLeaderSpawned)
            IsLeaderSpawned = true;
    }

    public bool RetreatOrderGiven
    {
        get { return m_RetreatOrderGiven; }
    }

    /// <summary>
    /// The setter raises onLeaderSpawned for true and onLeaderDied for false on every assignment,
    /// even when the value does not change.
    /// </summary>
    public bool IsLeaderSpawned
    {
        get { return m_LeaderSpawned; }
        set
        {
            if (value)
            {
                if (onLeaderSpawned != null)
                    onLeaderSpawned();
            }
            else if (onLeaderDied != null)
                onLeaderDied();

            m_LeaderSpawned = value;
        }
    }

    /// <summary>
    /// Compares by reference with a linear scan; the list is small.
    /// </summary>
    public bool IsSelected(Squad squad)
    {
        for (int i = 0; i < m_SelectedSquads.Count; ++i)
        {
            if (m_SelectedSquads[i] == squad)
                return true;
        }

        return false;
    }

    public bool IsAnySelected()
    {
        return m_SelectedSquads.Count > 0;
    }

    /// <summary>
    /// A squad in an attack group hands selection to that group and is never added here. Choosing a
    /// squad that is already selected also makes the RTS camera follow its center object. Either
    /// way the selection is cleared and this squad becomes the only entry, with OnActivate called
    /// only when playSfx is set.
    /// </summary>
    public void SelectSquad(Squad squad, bool playSfx = true)
    {
        if (squad == null)
            return;

        if (squad.attackGroup)
        {
            squad.attackGroup.SetSelected();
            return;
        }

        if (squad.IsDead() || squad.IsRetreating)
            return;

        if (IsSelected(squad))
        {
            RtsCamera current = RtsCamera.instance;
            if (current != null)
                current.Follow(squad.centerObject, false);
        }

        ClearSelection();
        m_SelectedSquads.Add(squad);

        if (playSfx)
            squad.OnActivate();
    }

    public void SelectAllSquads(bool playSfx = true)
    {
        SelectSquads(m_Squads, playSfx);
    }

    /// <summary>
    /// Clears the old selection first, so the list passed in must not be m_SelectedSquads itself,
    /// or it would be empty by the time the loop runs. A null list just leaves nothing selected.
    /// Null or destroyed entries and dead squads are skipped, but retreating squads are not.
    /// </summary>
    public void SelectSquads(List<Squad> targets, bool playSfx = true)
    {
        ClearSelection();
        int num = (object)targets == null ? 0 : targets.Count;
        for (int i = 0; i < num; ++i)
        {
            Squad squad = targets[i];
            if (!squad)
                continue;

            if (squad.IsDead())
                continue;

            m_SelectedSquads.Add(squad);
            if (playSfx)
                squad.OnActivate();
        }
    }

    /// <summary>
    /// Returns a copy, which can later be handed to SelectSquads safely because that method clears
    /// the live list before reading.
    /// </summary>
    public void SaveSquadSelection(out List<Squad> data)
    {
        data = new List<Squad>(m_SelectedSquads);
    }

    /// <summary>
    /// Calls OnDeactivate on every live selected squad before emptying the list.
    /// </summary>
    public void ClearSelection()
    {
        for (int i = 0; i < m_SelectedSquads.Count; ++i)
        {
            Squad squad = m_SelectedSquads[i];

            if (!squad)
                continue;

            squad.OnDeactivate();
        }

        m_SelectedSquads.Clear();
    }

    public bool CanSpawnSquad()
    {
        return true;
    }

    void Awake()
    {
        if (!InitSingleton())
            return;

        RegisterEvents();
    }

    /// <summary>
    /// Builds the color slot pools once, from the inspector lists and in their order. Until then
    /// InitializeSquadColor and InitializeGroupColor return magenta.
    /// </summary>
    void Start()
    {
        if (m_SquadColorSlots == null && SquadColors != null)
        {
            m_SquadColorSlots = new List<Tuple<UnityEngine.Color, Squad>>(SquadColors.Count);
            foreach (UnityEngine.Color squadColor in SquadColors)
                m_SquadColorSlots.Add(new Tuple<UnityEngine.Color, Squad>(squadColor, null));
        }

        if (m_GroupColorSlots != null || GroupColors == null)
            return;

        m_GroupColorSlots = new List<Tuple<UnityEngine.Color, AttackGroup>>(GroupColors.Count);
        foreach (UnityEngine.Color groupColor in GroupColors)
            m_GroupColorSlots.Add(new Tuple<UnityEngine.Color, AttackGroup>(groupColor, null));
    }

    /// <summary>
    /// Only the registered instance clears the singleton and unregisters events, so destroying a
    /// duplicate leaves the live manager intact.
    /// </summary>
    void OnDestroy()
    {
        if (s_Instance != this)
            return;

        s_Instance = null;
        UnregisterEvents();
    }

    void RegisterEvents()
    {
        TouchManager.onPress += OnPress;
        TouchManager.onRelease += OnRelease;
        BuildingManager.onBuildingDestroyed += OnBuildingDestroyed;
        BaseSoldierAI.UnitDied += OnUnitDestroyed;
    }

    void UnregisterEvents()
    {
        TouchManager.onPress -= OnPress;
        TouchManager.onRelease -= OnRelease;
        BuildingManager.onBuildingDestroyed -= OnBuildingDestroyed;
        BaseSoldierAI.UnitDied -= OnUnitDestroyed;
    }

    /// <summary>
    /// Restarts the shared squad index counter on every scene load, because this object persists
    /// across loads.
    /// </summary>
    void OnLevelWasLoaded(int value)
    {
        Squad.s_SquadIndex = 0;
    }

    void OnPress(GameObject go)
    {
        if (RtsCamera.instance && RtsCamera.instance.moving)
        {
            m_TouchPending = false;
            return;
        }

        m_TouchPending = true;
    }

    /// <summary>
    /// A press followed by a camera pan is treated as a drag, so the pending tap is dropped here
    /// and the later release is ignored.
    /// </summary>
    void LateUpdate()
    {
        if (RtsCamera.instance && RtsCamera.instance.moving)
            m_TouchPending = false;

        SquadMarker.UpdateInstances();
    }

    /// <summary>
    /// The new squad gets the first free color and becomes the sole selection, unless SelectSquad
    /// rejects it because it is dead, retreating or in an attack group. SquadSpawned is raised
    /// afterward in every case.
    /// </summary>
    public void AddSquad(Squad squad)
    {
        m_Squads.Add(squad);
        squad.SquadColor = InitializeSquadColor(squad);
        SelectSquad(squad, true);

        if (SquadSpawned != null)
            SquadSpawned();
    }

    public void AddDynamicSquad(Squad squad)
    {
        m_DynamicSquads.Add(squad);
    }

    /// <summary>
    /// A dynamic squad is only dropped from its own list. Any other squad gives back its color and
    /// leaves both the registry and the selection, and SquadRemoved is raised even if the squad was
    /// not registered.
    /// </summary>
    public void RemoveSquad(Squad squad)
    {
        if (m_DynamicSquads.Contains(squad))
        {
            m_DynamicSquads.Remove(squad);
            return;
        }

        ReleaseSquadColor(squad);
        m_Squads.Remove(squad);
        m_SelectedSquads.Remove(squad);

        if (SquadRemoved != null)
            SquadRemoved();
    }

    /// <summary>
    /// Enemy squads get white, and no slot. Otherwise the squad claims the first free slot in list
    /// order. For example, with colors A, B and C where only A is taken, the squad receives B.
    /// Calling this twice for one squad claims two slots, and a full pool returns magenta.
    /// </summary>
    public UnityEngine.Color InitializeSquadColor(Squad squad)
    {
        if (squad.IsEnemy)
            return UnityEngine.Color.white;

        if (m_SquadColorSlots == null)
            return UnityEngine.Color.magenta;

        int index = 0;
        int count = m_SquadColorSlots.Count;
        while (index < count)
        {
            Tuple<UnityEngine.Color, Squad> tuple = m_SquadColorSlots[index];
            if (tuple.Second == null)
            {
                m_SquadColorSlots[index] = new Tuple<UnityEngine.Color, Squad>(tuple.First, squad);
                return tuple.First;
            }

            ++index;
        }

        return UnityEngine.Color.magenta;
    }

    /// <summary>
    /// Works like InitializeSquadColor, but there is no enemy case.
    /// </summary>
    public UnityEngine.Color InitializeGroupColor(AttackGroup group)
    {
        if (m_GroupColorSlots == null)
            return UnityEngine.Color.magenta;

        int index = 0;
        int count = m_GroupColorSlots.Count;
        while (index < count)
        {
            Tuple<UnityEngine.Color, AttackGroup> tuple = m_GroupColorSlots[index];
            if (tuple.Second == null)
            {
                m_GroupColorSlots[index] = new Tuple<UnityEngine.Color, AttackGroup>(tuple.First, group);
                return tuple.First;
            }

            ++index;
        }

        return UnityEngine.Color.magenta;
    }

    /// <summary>
    /// Frees every slot owned by this squad, so a squad that claimed several colors releases them
    /// all.
    /// </summary>
    public void ReleaseSquadColor(Squad squad)
    {
        if (squad.IsEnemy)
            return;

        if (m_SquadColorSlots == null)
            return;

        int index = 0;
        int count = m_SquadColorSlots.Count;
        while (index < count)
        {
            Tuple<UnityEngine.Color, Squad> tuple = m_SquadColorSlots[index];
            if (tuple.Second == squad)
                m_SquadColorSlots[index] = new Tuple<UnityEngine.Color, Squad>(tuple.First, null);

            ++index;
        }
    }

    public void ReleaseGroupColor(AttackGroup group)
    {
        if (m_GroupColorSlots == null)
            return;

        int index = 0;
        int count = m_GroupColorSlots.Count;
        while (index < count)
        {
            Tuple<UnityEngine.Color, AttackGroup> tuple = m_GroupColorSlots[index];
            if (tuple.Second == group)
                m_GroupColorSlots[index] = new Tuple<UnityEngine.Color, AttackGroup>(tuple.First, null);

            ++index;
        }
    }

    public int GetSquadCount()
    {
        return m_Squads.Count;
    }

    /// <summary>
    /// Any index at or past the count returns null instead of throwing.
    /// </summary>
    public Squad GetSquadAt(int index)
    {
        if (index >= GetSquadCount())
            return null;

        return m_Squads[index];
    }

    /// <summary>
    /// Consumes the pending flag first, so each press yields at most one command. The release is
    /// then dropped in these cases: the camera is moving, no level is loaded, the level is the
    /// player's stronghold, the touch landed on GUI, a pickup was hit, or a locked grid blocker was
    /// hit. Otherwise the released object becomes every selected squad's user target.
    /// </summary>
    void OnRelease(GameObject go)
    {
        if (!m_TouchPending)
            return;

        m_TouchPending = false;

        if (RtsCamera.instance)
        {
            if (RtsCamera.instance.moving)
                return;
        }

        if (!GameManager.Instance || GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            return;

        if (TouchManager.Instance != null)
        {
            if (TouchManager.Instance.TouchOnGUI)
                return;

            if (TouchManager.Instance.HitData.collider != null)
            {
                if (TouchManager.Instance.HitData.collider.GetComponent<Pickup>() != null)
                    return;

                GridBlocker component =
                    TouchManager.Instance.HitData.collider.GetComponent<GridBlocker>();
                if (component != null &&
                    !BlockerManager.Instance.IsBlockerUnlocked(component.UniqueID))
                    return;
            }
        }

        for (int index = 0; index < m_SelectedSquads.Count; ++index)
        {
            Squad squad = m_SelectedSquads[index];
            if (squad)
                squad.SetUserTarget(go, false);
        }
    }

    /// <summary>
    /// Deals each player unit damage equal to its own maximum hit points. Walking backward keeps
    /// the loop valid if a unit leaves PlayerInstances during the hit.
    /// </summary>
    public void KillAllPlayerUnits(bool generateLoot = true)
    {
        List<BaseSoldierAI> playerInstances = BaseSoldierAI.PlayerInstances;
        for (int index = playerInstances.Count - 1; index >= 0; --index)
        {
            BaseSoldierAI baseSoldierAi = playerInstances[index];
            if (baseSoldierAi == null)
                continue;

            baseSoldierAi
                .Takehit(baseSoldierAi.maxHitpoints, eWeaponTypes.SWORD, null, generateLoot, false);
        }
    }

    /// <summary>
    /// Returns the squad of the nearest living SquadMemberAI within maxDist, or null if there is
    /// none.
    /// </summary>
    public Squad GetClosestSquadFromPosition(Vector3 pos, float maxDist)
    {
        SquadMemberAI squadMemberAi = GetClosestPlayerUnitFromPosition(pos, maxDist) as SquadMemberAI;
        if (squadMemberAi != null)
            return squadMemberAi.GetSquad();

        return null;
    }

    /// <summary>
    /// Compares squared 2D distances against maxDist squared, using a strict less-than. With
    /// maxDist 10 the threshold is 100, so a unit at squared distance 64 beats one at 81, and a
    /// unit at exactly 100 is excluded. On a tie the earlier list entry is kept.
    /// </summary>
    public BaseSoldierAI GetClosestPlayerUnitFromPosition(Vector3 pos, float maxDist)
    {
        List<BaseSoldierAI> playerInstances = BaseSoldierAI.PlayerInstances;
        if (playerInstances.Count <= 0)
            return null;

        float closestSqrDist = maxDist * maxDist;
        BaseSoldierAI baseSoldierAi1 = null;
        for (int index = 0; index < playerInstances.Count; ++index)
        {
            // Only living SquadMemberAI units still active in the scene are considered. Other
            // player units are ignored.
            SquadMemberAI squadMemberAi = playerInstances[index] as SquadMemberAI;
            if (squadMemberAi == null)
                continue;

            if (!squadMemberAi.isAlive)
                continue;

            if (!squadMemberAi.cachedGameObject.activeInHierarchy)
                continue;

            float sqrDist = ToolKit.SqrDistance2D(pos, squadMemberAi.cachedTransform.position);
            if (sqrDist < (double) closestSqrDist)
            {
                closestSqrDist = sqrDist;
                baseSoldierAi1 = squadMemberAi;
            }
        }

        return baseSoldierAi1;
    }

    /// <summary>
    /// Uses the same squared-distance search as the player version, but any living enemy instance
    /// counts, with no type or active check.
    /// </summary>
    public BaseSoldierAI GetClosestEnemyUnitFromPosition(Vector3 pos, float maxDist)
    {
        List<BaseSoldierAI> enemyInstances = BaseSoldierAI.EnemyInstances;
        if (enemyInstances.Count <= 0)
            return null;

        float closestSqrDist = maxDist * maxDist;
        BaseSoldierAI baseSoldierAi1 = null;
        for (int index = 0; index < enemyInstances.Count; ++index)
        {
            BaseSoldierAI baseSoldierAi2 = enemyInstances[index];
            if (baseSoldierAi2 == null)
                continue;

            if (!baseSoldierAi2.isAlive)
                continue;

            float sqrDist = ToolKit.SqrDistance2D(pos, baseSoldierAi2.cachedTransform.position);
            if (sqrDist < (double) closestSqrDist)
            {
                closestSqrDist = sqrDist;
                baseSoldierAi1 = baseSoldierAi2;
            }
        }

        return baseSoldierAi1;
    }

    /// <summary>
    /// Buildings that are destroyed or have no hit points are skipped. The flags can also skip
    /// buildings that are not attackable, walls, or anything but defences. When a building has an
    /// AI collider, distance is measured to the nearest point on its bounds, so the near edge of a
    /// large building counts rather than its center.
    /// </summary>
    public Building GetClosestBuildingFromPosition(Vector3 pos, float maxDist, bool ignoreWall = false,
        bool defenseOnly = false, bool ignoreAttackable = false)
    {
        List<Building> allInstances = Building.AllInstances;
        if (allInstances.Count <= 0)
            return null;

        float closestSqrDist = maxDist * maxDist;
        Building building1 = null;
        {
            int index = 0;
            float sqrDist;
            int count = allInstances.Count;
            for (; index < count; ++index)
            {
                Building building2 = allInstances[index];
                if (building2 == null)
                    continue;

                if (building2.Destroyed)
                    continue;

                if (!ignoreAttackable)
                {
                    if (!building2.Attackable(false))
                        continue;
                }

                if (ignoreWall)
                {
                    if (building2.buildingClass == eBuildingClass.WALL)
                        continue;
                }

                if (defenseOnly)
                {
                    if (building2.buildingClass != eBuildingClass.DEFENCE)
                        continue;
                }

                if (building2.Hitpoints <= 0)
                    continue;

                Vector3 vec1 = !building2.HasAiCollider
                    ? building2.position
                    : building2.AiCollider.ClosestPointOnBounds(pos);
                sqrDist = ToolKit.SqrDistance2D(pos, vec1);
                if (sqrDist < (double) closestSqrDist)
                {
                    closestSqrDist = sqrDist;
                    building1 = building2;
                }
            }
        }
        return building1;
    }

    /// <summary>
    /// Selects the first registered squad, in list order, whose members include a leader. If none
    /// does, the selection is left as it is.
    /// </summary>
    public void SelectSquadWithLeader()
    {
        for (int index1 = 0; index1 < m_Squads.Count; ++index1)
        {
            if (m_Squads[index1] != null && m_Squads[index1].m_Members != null)
            {
                for (int index2 = 0; index2 < m_Squads[index1].m_Members.Count; ++index2)
                {
                    if (m_Squads[index1].m_Members[index2].IsLeader())
                    {
                        SelectSquad(m_Squads[index1], true);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refreshes each building's cost override, orders every registered squad to retreat, resets
    /// all squad builders, and gives squads 20 seconds before WaitForExtraction forces the battle
    /// end.
    /// </summary>
    public void Retreat()
    {
        if (m_RetreatOrderGiven)
            return;

        m_RetreatOrderGiven = true;

        for (int index = 0; index < Building.AllInstances.Count; ++index)
        {
            Building building = Building.AllInstances[index];
            if (building)
                building.UpdateCostOverride();
        }

        for (int index = 0; index < m_Squads.Count; ++index)
        {
            Squad squad = m_Squads[index];
            if (squad)
                squad.Retreat();
        }

        SquadBuilder.ResetAll(false);
        m_RetreatTimeout = Time.time + 20f;
        StartCoroutine(WaitForExtraction());
    }

    /// <summary>
    /// Checks before the first wait, so an all-ready state ends the battle at once; after that it
    /// polls every half second. Zeroing the timeout through ClearRetreat also ends the loop at its
    /// next check. The battle end is requested only if a RaidManager exists.
    /// </summary>
    IEnumerator WaitForExtraction()
    {
        while (!AreSquadsReadyForExtraction() && m_RetreatTimeout > Time.time)
        {
            yield return Yielders.Get(0.5f);
        }

        if (RaidManager.Instance)
        {
            RaidManager.Instance.RequestBattleEnd();
        }
    }

    /// <summary>
    /// Dead squads and enemy squads never block. With no registered squads, or only such squads,
    /// this returns true.
    /// </summary>
    bool AreSquadsReadyForExtraction()
    {
        for (int index = 0; index < m_Squads.Count; ++index)
        {
            Squad squad = m_Squads[index];
            if (squad.IsDead())
                continue;

            if (!squad.IsEnemy && !squad.IsReadyForExtraction)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Lets Retreat run again.
    /// </summary>
    public void ClearRetreat()
    {
        m_RetreatOrderGiven = false;
        m_RetreatTimeout = 0.0f;
    }

    /// <summary>
    /// Building and unit deaths share the same revalidation, keyed on the dead object's GameObject.
    /// </summary>
    public void OnBuildingDestroyed(Building b)
    {
        UpdateSquadTargets(b.cachedGameObject);
    }

    public void OnUnitDestroyed(BaseSoldierAI soldier)
    {
        UpdateSquadTargets(soldier.cachedGameObject);
    }

    /// <summary>
    /// For each squad, a user or override target that points at the destroyed object, or is no
    /// longer valid, is reset. Dynamic squads also recalculate a missing or stale AI target,
    /// passing false. A new path is requested at most once per squad, and only when something
    /// changed.
    /// </summary>
    void UpdateSquadTargets(GameObject go)
    {
        for (int index = 0; index < m_DynamicSquads.Count; ++index)
        {
            Squad squad = m_DynamicSquads[index];
            if (squad == null)
                continue;

            bool requiresPathRecalculation = false;
            if (squad.userTarget != null)
            {
                if (squad.userTarget.TargetGameObject == go || !squad.userTarget.IsValid)
                {
                    squad.ResetUserTarget(false);
                    requiresPathRecalculation = true;
                }
            }

            if (squad.overrideTarget != null)
            {
                if (squad.overrideTarget.TargetGameObject == go || !squad.overrideTarget.IsValid)
                {
                    squad.ResetOverrideTarget();
                    requiresPathRecalculation = true;
                }
            }

            if (squad.aiTarget == null || squad.aiTarget.TargetGameObject == go ||
                !squad.aiTarget.IsValid)
            {
                if (squad.RecalculateAiTarget(false))
                    requiresPathRecalculation = true;
            }

            if (requiresPathRecalculation)
                squad.FindNewPath();
        }

        for (int index = 0; index < m_Squads.Count; ++index)
        {
            Squad squad = m_Squads[index];
            if (squad == null)
                continue;

            bool requiresPathRecalculation = false;

            Squad.TargetObjective userTarget = squad.userTarget;
            if (userTarget != null)
            {
                if (userTarget.TargetGameObject == go || !userTarget.IsValid)
                {
                    squad.ResetUserTarget(false);
                    requiresPathRecalculation = true;
                }
            }

            Squad.TargetObjective overrideTarget = squad.overrideTarget;
            if (overrideTarget != null)
            {
                if (overrideTarget.TargetGameObject == go || !overrideTarget.IsValid)
                {
                    squad.ResetOverrideTarget();
                    requiresPathRecalculation = true;
                }
            }

            Squad.TargetObjective aiTarget = squad.aiTarget;
            // Registered squads recalculate their AI target only when a user or override target
            // was just cleared or the AI target itself is gone, and only if an AI target already exists.
            if (aiTarget != null &&
                (requiresPathRecalculation || aiTarget.TargetGameObject == go || !aiTarget.IsValid) &&
                squad.RecalculateAiTarget(true))
                requiresPathRecalculation = true;

            if (requiresPathRecalculation)
                squad.FindNewPath();
        }
    }
}
