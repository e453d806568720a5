/*
 * Drives the shared behaviour of a soldier unit in a Unity scene. On Awake it configures the
 * NavMeshAgent and colliders, and it loads stats from unit level data or from leader settings. It
 * tracks hitpoints, timed slow, zombie and stun effects, movement orders and sounds. Two static
 * lists hold every registered player and enemy unit; Start adds each unit to one of them, and the
 * targeting search reads them to find the nearest live, visible opponent, while the building
 * search ranks buildings by nav mesh path length. Takehit, Heal and AddHitpoints change hitpoints,
 * update the damage popup and health bar, record replay events while recording and skip unforced
 * input while replaying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BaseSoldierAI : MonoBehaviour
{
    /// <summary>
    /// Filled lazily by the properties below so repeated access skips the component lookup; the
    /// check uses Unity's overloaded bool, so a destroyed reference also counts as empty.
    /// </summary>
    private Transform m_CachedTransform;
    private GameObject m_CachedGameObject;
    public Transform cachedTransform
    {
        get
        {
            if (!m_CachedTransform)
            {
                m_CachedTransform = transform;
            }
            return m_CachedTransform;
        }
    }

    public GameObject cachedGameObject
    {
        get
        {
            if (!m_CachedGameObject)
            {
                m_CachedGameObject = gameObject;
            }
            return m_CachedGameObject;
        }
    }

    /// <summary>
    /// Filled in Start from child components; a non-empty DamageEvent or ProjectileEvent array sets
    /// the matching bUse flag below.
    /// </summary>
    public ActionDoDamage[] DamageEvent;
    protected ActionSpawnParticle[] AttackParticleEvents;
    public ActionFireProjectile[] ProjectileEvent;
    protected bool bUseDamageEvents = false;
    protected bool bUseProjectileEvents = false;

    /// <summary>
    /// Raised when a hit in Takehit brings hitpoints to zero, after Remove has already hidden the
    /// unit.
    /// </summary>
    public static Action<BaseSoldierAI> UnitDied;

    /// <summary>
    /// Shared by every instance: the registry of player units that GetClosestUnit searches.
    /// Whichever accessor runs first creates it.
    /// </summary>
    protected static List<BaseSoldierAI> playerInstances;
    public static List<BaseSoldierAI> PlayerInstances
    {
        get
        {
            if (playerInstances == null)
            {
                playerInstances = new List<BaseSoldierAI>();
            }
            return playerInstances;
        }
    }

    /// <summary>
    /// Adds a unit once; a second call with the same unit is ignored, so the list holds no
    /// duplicates. Contains makes each call linear in the list size.
    /// </summary>
    public static void AddPlayerInstance(BaseSoldierAI a)
    {
        if(playerInstances == null)
        {
            playerInstances = new List<BaseSoldierAI>();
        }
        if (playerInstances.Contains(a))
        {
            return;
        }
        playerInstances.Add(a);
    }

    /// <summary>
    /// Removing a unit that is not listed does nothing, but the list is still created if it did not
    /// exist yet.
    /// </summary>
    public static void RemovePlayerInstance(BaseSoldierAI a)
    {
        if (playerInstances == null)
        {
            playerInstances = new List<BaseSoldierAI>();
        }
        if (!playerInstances.Contains(a))
        {
            return;
        }
        playerInstances.Remove(a);
    }

    /// <summary>
    /// Enemy counterpart of playerInstances, with the same lazy creation and duplicate-free add and
    /// remove.
    /// </summary>
    protected static List<BaseSoldierAI> enemyInstances;
    public static List<BaseSoldierAI> EnemyInstances
    {
        get
        {
            if (enemyInstances == null)
            {
                enemyInstances = new List<BaseSoldierAI>();
            }
            return enemyInstances;
        }
    }

    public static void AddEnemyInstance(BaseSoldierAI a)
    {
        if (enemyInstances == null)
        {
            enemyInstances = new List<BaseSoldierAI>();
        }
        if (enemyInstances.Contains(a))
        {
            return;
        }
        enemyInstances.Add(a);
    }

    public static void RemoveEnemyInstance(BaseSoldierAI a)
    {
        if (enemyInstances == null)
        {
            enemyInstances = new List<BaseSoldierAI>();
        }
        if (!enemyInstances.Contains(a))
        {
            return;
        }
        enemyInstances.Remove(a);
    }
    /// <summary>
    /// Level passed to the stat lookup in Start for enemy units; LoadStats overwrites it with the
    /// level from the stat set.
    /// </summary>
    public int level;

    protected bool m_bAttacking;
    public int attacksPerCycle = 1;

    /// <summary>
    /// Current hitpoints; Start and both stat loaders reset it to maxHitpoints, and isAlive treats
    /// any value above zero as alive.
    /// </summary>
    public int m_iHitpoints = 100;
    protected bool m_bSpecialAttacking = false;
    public float AttackRange = 2.0f;
    public int maxHitpoints = 100;
    public int baseDamage = 10;
    public float attackSpeed = 1.0f;

    protected float _walkspeed = 1f;
    /// <summary>
    /// Upper bound applied only to the agent speed in SetNavAgentSpeed; walkSpeed itself is never
    /// clamped. float.MaxValue means no limit.
    /// </summary>
    private float m_fSpeedLimit = float.MaxValue;
    /// <summary>
    /// Agent base offset captured in Awake, so SetBaseOffset adds to this fixed value instead of to
    /// the current offset.
    /// </summary>
    private float m_fOriginalBaseOffset;
    public bool mitigate;
    public bool stunned;
    public bool disableAttacking;
    public float cliffSpeedMultiplier = 0.5f;
    public float militaryMul = 1;
    public float economyMul = 1;
    public float defensiveMul = 1;
    public float wallMul = 1;
    public float constructionMul = 1f;
    public float importantMul = 1;
    public float leaderMul = 1;
    public float duration = 1;
    public float area = 1;
    /// <summary>
    /// Damage factor applied by Takehit while mitigate is set; SetMitigate resets it to 1 when
    /// mitigation is turned off.
    /// </summary>
    public float mitigation = 1;

    /// <summary>
    /// Radius for the unit and building searches and for CanSee; it is compared as a squared 2D
    /// distance against TargetingRange squared.
    /// </summary>
    public float TargetingRange = 20f;

    public bool isAlive
    {
        get
        {
            return m_iHitpoints > 0;
        }
    }

    /// <summary>
    /// Virtual so subclasses can change speed; the slow, zombie and stat code all write through
    /// this property and then push the value to the agent with SetNavAgentSpeed.
    /// </summary>
    public virtual float walkSpeed
    {
        get
        {
            return _walkspeed;
        }
        set
        {
            _walkspeed = value;
        }
    }

    /// <summary>
    /// Reads the backing field directly, so any override of walkSpeed is bypassed; with the base
    /// setter it still includes an active slow or zombie multiplier, because those write into the
    /// same field.
    /// </summary>
    public float OriginalWalkSpeed
    {
        get
        {
            return _walkspeed;
        }
    }

    /// <summary>
    /// Example: with walkSpeed 3 and a limit of 1.5 the agent moves at 1.5, while walkSpeed stays
    /// 3, so ResetSpeedLimit brings the agent back to 3.
    /// </summary>
    public void SetSpeedLimit(float l)
    {
        m_fSpeedLimit = l;
        SetNavAgentSpeed(walkSpeed);
    }

    public void ResetSpeedLimit()
    {
        m_fSpeedLimit = float.MaxValue;
        SetNavAgentSpeed(walkSpeed);
    }

    /// <summary>
    /// The offset is relative to the value captured in Awake, so two calls with 0.5 give the
    /// original plus 0.5, not plus 1.
    /// </summary>
    public void SetBaseOffset(float f)
    {
        if (navAgent)
        {
            navAgent.baseOffset = m_fOriginalBaseOffset + f;
        }
    }

    public void ResetBaseOffset()
    {
        if (navAgent)
        {
            navAgent.baseOffset = m_fOriginalBaseOffset;
        }
    }

    /// <summary>
    /// All speed changes go through here so the speed limit is respected; it does nothing while no
    /// agent has been found.
    /// </summary>
    public void SetNavAgentSpeed(float s)
    {
        if (navAgent)
        {
            navAgent.speed = Mathf.Min(s, m_fSpeedLimit);
        }
    }

    public UnitTypes unitType = UnitTypes.SCOUNDRELL;
    protected bool cheering = false;

    public bool IsCheering()
    {
        return cheering;
    }

    protected bool m_bDead = false;
    protected UnityEngine.NavMeshAgent navAgent;
    protected SoldierAnimations anims;
    protected HealthBar healthBar;
    public UnityEngine.NavMeshAgent GetNavAgent()
    {
        return navAgent;
    }

    /// <summary>
    /// A negative index from LeaderManager marks a non-leader unit type.
    /// </summary>
    public bool IsLeader()
    {
        if (LeaderManager.LeaderTypeToIndex(unitType) < 0)
        {
            return false;
        }

        return true;
    }

    public bool IsEnemy()
    {
        return m_Enemy;
    }

    public void SetEnemy(bool enemy)
    {
        m_Enemy = enemy;
    }

    public bool UsePrimarySpecialAnimation()
    {
        return m_bPrimarySpecialAttack;
    }

    /// <summary>
    /// In the player's or a friend's stronghold every unit counts as defensive; elsewhere only
    /// enemy units do. A defensive unit gets null from GetClosestBuilding and uses the idle filter
    /// in GetClosestUnit.
    /// </summary>
    public bool isDefensiveUnit
    {
        get
        {
            if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD || GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
            {
                return true;
            }
            return m_Enemy;
        }
    }

    /// <summary>
    /// Extra maximum hitpoints granted by the vest buff, computed in LoadStats as the buffed
    /// maximum minus the base; CompleteHandler subtracts it again when the buff changes to
    /// unfriendly for the unit's side.
    /// </summary>
    protected int KelpLarVestsHealthIncAmount = 0;
    protected float KelpLarVestsHealthMul = 1f;
    protected float SharpenSwordsDamageInc = 1f;
    protected float EnragePotionDamageInc = 0f;
    protected float EnragePotionDamageTaken = 0f;
    protected float ZombiePowderDamageInc = 0f;
    protected float ZombiePowderDamageTaken = 0f;
    public bool attackControlledTower = false;

    /// <summary>
    /// The slow and zombie effects each keep a remaining time, an active flag and the multiplier
    /// applied to walkSpeed, so Update can divide that same multiplier back out when the time runs
    /// out.
    /// </summary>
    private bool m_bSlowed = false;
    private float m_fSlowedTime;
    private float m_fSlowAmount = 1f;
    private bool m_bZombied = false;
    private float m_fZombiedTime;
    private float m_fZombieSpeedMul = 1f;
    public int RagdollTime = 5;

    public GameObject PoofParticle;
    public GameObject DeathParticle;
    public GameObject AttackSequence;
    public bool m_Enemy;
    protected bool m_bPrimarySpecialAttack = true;

    /// <summary>
    /// Popup reused by additive damage and heal messages while its lifeTime is positive; it is not
    /// serialized, so each instance starts without one.
    /// </summary>
    [System.NonSerialized]
    private DamageMessage m_DamageMessageObj;
    private static UnityEngine.Object s_SharedObject;

    public bool merged
    {
        get
        {
            return m_bMerged;
        }
        set
        {
        }
    }

    private bool m_bMerged = false;
    private MeshMerger m_MeshBatcher;

    /// <summary>
    /// Marks the unit as part of a merged mesh; if a batcher is given, Remove and Revive set the
    /// unit's visibility in it and OnDestroy removes the unit's mesh from it.
    /// </summary>
    public virtual void SetMerged(MeshMerger m = null)
    {
        m_bMerged = true;
        m_MeshBatcher = m;
    }
    /// <summary>
    /// Set by the first LoadStats(UnitTypes, bool, int) call so that later calls through that
    /// overload do nothing.
    /// </summary>
    private bool m_bLoaded = false;

    /// <summary>
    /// Static area masks shared by all units and computed once, in the first Awake; -1 means not
    /// built yet.
    /// </summary>
    public static int m_NavMeshLayer = -1;
    public static int m_NavMeshLayerWithWalls = -1;

    public virtual void Awake()
    {
        // Walkable plus Cliff areas; the & 31 keeps the shift count inside a 32-bit mask.
        if (m_NavMeshLayer == -1)
        {
            m_NavMeshLayer = 1 << UnityEngine.NavMesh.GetAreaFromName("Walkable");
            m_NavMeshLayer |= 1 << (UnityEngine.NavMesh.GetAreaFromName("Cliff") & 31);
        }
        if (m_NavMeshLayerWithWalls == -1)
        {
            // Same areas as above plus Wall; IgnoreWalls and the off-mesh recovery in
            // SetDestination use this mask.
            m_NavMeshLayerWithWalls = 1 << UnityEngine.NavMesh.GetAreaFromName("Walkable");
            m_NavMeshLayerWithWalls |= 1 << (UnityEngine.NavMesh.GetAreaFromName("Cliff") & 31);
            m_NavMeshLayerWithWalls |= 1 << (UnityEngine.NavMesh.GetAreaFromName("Wall") & 31);
        }

        // Global nav mesh settings, assigned only when they differ from the wanted values.
        if (UnityEngine.NavMesh.avoidancePredictionTime != 0.5f)
            UnityEngine.NavMesh.avoidancePredictionTime = 0.5f;
        if (UnityEngine.NavMesh.pathfindingIterationsPerFrame != 200)
            UnityEngine.NavMesh.pathfindingIterationsPerFrame = 200;

        // Doubles both the agent radius and the capsule radius below.
        float scale = 2f;
        navAgent = GetComponent<UnityEngine.NavMeshAgent>();
        if (navAgent)
        {
            // Set nav mesh agent values that work best for the game
            navAgent.angularSpeed = 1000f;
            navAgent.acceleration = 1000f;
            navAgent.stoppingDistance = 0.1f;
            navAgent.radius *= scale;
            // Auto braking, automatic repathing and off-mesh link traversal are off, so path
            // following changes only through explicit calls such as SetDestination and
            // StopCurrentPath.
            navAgent.autoBraking = false;
            navAgent.autoRepath = false;
            navAgent.autoTraverseOffMeshLink = false;
            SetNavAgentSpeed(walkSpeed);

            // The agent starts with the walkable-and-cliff mask, so it does not path across walls
            // until IgnoreWalls(true) is called.
            navAgent.areaMask = m_NavMeshLayer;

            m_fOriginalBaseOffset = navAgent.baseOffset;
        }

        // A kinematic Rigidbody is added when missing, so the trigger capsule below takes part in
        // trigger events without being moved by physics.
        Rigidbody r = GetComponent<Rigidbody>();
        if (!r)
        {
            r = cachedGameObject.AddComponent<Rigidbody>();
            r.isKinematic = true;
        }

        CharacterController c = GetComponent<CharacterController>();
        CapsuleCollider cap = GetComponent<CapsuleCollider>();
        // A CharacterController is replaced by a capsule with the same radius, height and centre,
        // created only if no capsule exists. The controller is disabled before Destroy because
        // Destroy takes effect only at the end of the frame.
        if (c)
        {
            if (cap == null)
            {
                cap = cachedGameObject.AddComponent<CapsuleCollider>();
                cap.radius = c.radius;
                cap.height = c.height;
                cap.center = c.center;
            }
            c.enabled = false;
            GameObject.Destroy(c);
        }

        // The capsule, found or created, is scaled like the agent and made a trigger; in the
        // player's stronghold it is disabled entirely.
        if (cap)
        {
            cap.radius *= scale;
            cap.isTrigger = true;
            if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                cap.enabled = false;
            }
        }

        // Paired with the unsubscribe in OnDestroy, so the static event does not keep calling a
        // destroyed unit.
        BuffManager.OnBuffStateChanged += CompleteHandler;
    }

    /// <summary>
    /// Runs for enemy units only when forceAll is set, and for player units only when it is not;
    /// the side passed to GetBuffValue is !forceAll. For KELPLAR_VESTS with friendly false, the
    /// vest bonus is removed from maxHitpoints, current hitpoints are clamped and the bonus is
    /// cleared. Example: a maximum of 250 with a 50 bonus becomes 200, and 230 current hitpoints
    /// drop to 200.
    /// </summary>
    internal void CompleteHandler(BuffID id, bool friendly, bool forceAll)
    {
        if (BuffManager.Instance != null && (IsEnemy() && forceAll || !IsEnemy() && !forceAll))
        {
            if (id == BuffID.SHARPEN_SWORDS)
                SharpenSwordsDamageInc = BuffManager.Instance.GetBuffValue(!forceAll, BuffID.SHARPEN_SWORDS) - 1;
            if (id == BuffID.KELPLAR_VESTS)
            {
                KelpLarVestsHealthMul = BuffManager.Instance.GetBuffValue(!forceAll, BuffID.KELPLAR_VESTS);
                if (!friendly)
                {
                    maxHitpoints -= KelpLarVestsHealthIncAmount;
                    if (m_iHitpoints > maxHitpoints)
                        m_iHitpoints = maxHitpoints;
                    KelpLarVestsHealthIncAmount = 0;
                }
            }
        }
    }

    void BOuchit(BaseSoldierAI sender)
    {
        if (sender == this)
        {
            return;
        }
        if (!sender.IsLeader())
        {
            return;
        }
    }

    public virtual void Start()
    {
        // Warp places the agent at the transform's current position before any pathing starts.
        if (navAgent)
        {
            navAgent.Warp(cachedTransform.position);
        }

        m_bSlowed = false;
        m_fSlowedTime = 0f;
        // Hitpoints start full here; enemy units then reload them through LoadStats below.
        m_iHitpoints = maxHitpoints;
        AttackParticleEvents = GetComponentsInChildren<ActionSpawnParticle>();
        DamageEvent = GetComponentsInChildren<ActionDoDamage>();
        if (DamageEvent != null)
        {
            if (DamageEvent.Length > 0)
            {
                bUseDamageEvents = true;
            }
        }

        ProjectileEvent = GetComponentsInChildren<ActionFireProjectile>();
        if(ProjectileEvent != null && ProjectileEvent.Length > 0)
        {
            bUseProjectileEvents = true;
        }

        anims = GetComponent<SoldierAnimations>();
        // Enemy units register and load stats for their own level; player units are only
        // registered here. The m_bLoaded guard in LoadStats stops any second load through that
        // overload.
        if (m_Enemy)
        {
            AddEnemyInstance(this);
            LoadStats(unitType, false, level);
        }
        else
        {
            AddPlayerInstance(this);
        }
    }

    /// <summary>
    /// Counts down the slow and zombie timers. On expiry it divides walkSpeed by the multiplier
    /// that was applied: a 0.5 slow turned 4 into 2, and the division restores 4. Zombie expiry
    /// also clears both zombie damage modifiers. Update does not run while the component is
    /// disabled, as after StartCheering or Remove, so the timers pause then.
    /// </summary>
    void Update()
    {
        if (m_bSlowed)
        {
            m_fSlowedTime -= Time.deltaTime;
            if (m_fSlowedTime <= 0f)
            {
                walkSpeed /= m_fSlowAmount;
                SetNavAgentSpeed(walkSpeed);
                m_bSlowed = false;
            }
        }
        if (m_bZombied)
        {
            m_fZombiedTime -= Time.deltaTime;
            if (m_fZombiedTime <= 0f)
            {
                walkSpeed /= m_fZombieSpeedMul;
                SetNavAgentSpeed(walkSpeed);
                ZombiePowderDamageInc = 0f;
                ZombiePowderDamageTaken = 0f;
                m_bZombied = false;
            }
        }
    }

    /// <summary>
    /// Runs after Update has moved the unit, so the health bar follows its latest position: 1.5
    /// units above it in screen space, with z set to 0.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (healthBar != null && healthBar.cachedGameObject.activeSelf)
        {
            Vector3 pos = ToolKit.GetPositionOnScreen(cachedTransform.position + Vector3.up * 1.5f);
            healthBar.cachedTransform.localPosition = new Vector3(pos.x, pos.y, 0);
        }
    }

    /// <summary>
    /// Hides the unit without destroying it: releases the health bar, moves the object far away,
    /// hides it from the mesh batcher, turns off its shadow renderer, then deactivates, renames and
    /// relayers it. The unit stays in its instance list; GetClosestUnit skips it because it is
    /// inactive.
    /// </summary>
    public virtual void Remove()
    {
        if(healthBar)
        {
            GUIManager.Instance.RemoveHealthBar(healthBar);
            healthBar = null;
        }

        cachedTransform.position = new Vector3(-2000, -2000, -2000);

        if(m_MeshBatcher != null)
        {
            m_MeshBatcher.SetVisible(cachedGameObject, false);
        }

        UnitShadow shadow = GetComponent<UnitShadow>();
        if (shadow)
        {
            if (shadow.skinnedMeshRenderer)
            {
                shadow.skinnedMeshRenderer.enabled = false;
            }
        }

        cachedGameObject.SetActive(false);
        cachedGameObject.name += "_DESTROYED";
        cachedGameObject.layer = 0;
        enabled = false;
    }

    /// <summary>
    /// Undoes the visibility parts of Remove: batcher visibility, shadow, an existing health bar
    /// and the active state. It does not restore position, name, layer, hitpoints or the dead flag.
    /// </summary>
    public virtual void Revive()
    {
        if (m_MeshBatcher != null)
        {
            m_MeshBatcher.SetVisible(cachedGameObject, true);
        }

        UnitShadow shadow = GetComponent<UnitShadow>();
        if (shadow)
        {
            if (shadow.skinnedMeshRenderer)
            {
                shadow.skinnedMeshRenderer.enabled = true;
            }
        }

        if (healthBar != null && !healthBar.cachedGameObject.activeInHierarchy)
            NGUITools.SetActive(healthBar.cachedGameObject, true);
        cachedGameObject.SetActive(true);
        enabled = true;
    }

    /// <summary>
    /// Unregisters the buff handler and releases the health bar and batched mesh; the GUIManager
    /// check lets this run when no manager instance exists.
    /// </summary>
    protected virtual void OnDestroy()
    {
        BuffManager.OnBuffStateChanged -= CompleteHandler;
        if (healthBar)
        {
            if (GUIManager.Instance)
            {
                GUIManager.Instance.RemoveHealthBar(healthBar);
            }
            healthBar = null;
        }

        if (m_MeshBatcher != null)
        {
            m_MeshBatcher.RemoveMesh(cachedGameObject);
        }
    }

    /// <summary>
    /// Applies the stats for one level; a null stat set leaves every value unchanged.
    /// </summary>
    public void LoadStats(UnitTypes t, UnitLevelStat s, bool bUpgradeNow)
    {
        if (s == null)
        {
            return;
        }

        AttackRange = s.attackRange;
        // Keeps the attack range outside the agent radius: with a radius of 0.5 and a stat range
        // of 0.4, the range becomes 0.7.
        if (navAgent)
        {
            if (AttackRange <= navAgent.radius)
            {
                AttackRange = navAgent.radius + 0.2f;
            }
        }
        level = s.level;
        // The vest bonus in absolute hitpoints: a maximum of 200 with multiplier 1.25 gives
        // (int)250 - 200 = 50.
        if (BuffManager.Instance)
        {
            KelpLarVestsHealthMul = BuffManager.Instance.GetBuffValue(!IsEnemy(), BuffID.KELPLAR_VESTS);
            KelpLarVestsHealthIncAmount = ((int)(s.maxHitpoints * KelpLarVestsHealthMul) - s.maxHitpoints);
        }
        // The upgrade path scales stats by the building bonuses and adds the vest bonus, e.g. 200
        // hitpoints with a 1.1 bonus gives 220 + 50 = 270. The speed bonus is a fraction added on
        // top, so 0.1 turns a walk speed of 2 into 2.2. The other path uses the raw stat values.
        if (bUpgradeNow)
        {
            // Hitpoints and attack must recalculate stats on the fly (herein Upgrade)
            maxHitpoints = (int)(s.maxHitpoints * BuildingManager.Instance.GetUnitHitpointBonus(t)) + KelpLarVestsHealthIncAmount;
            baseDamage = (int)(s.damage * BuildingManager.Instance.GetUnitDamageBonus(t));
            float speedBonus = s.walkSpeed * BuildingManager.Instance.GetMovementSpeedBonus();
            walkSpeed = s.walkSpeed + speedBonus;
            SetNavAgentSpeed(walkSpeed);
        }
        else
        {
            maxHitpoints = s.maxHitpoints;
            baseDamage = s.damage;
            walkSpeed = s.walkSpeed;
            SetNavAgentSpeed(walkSpeed);
        }

        // Damage is made non-negative, whichever path set it.
        baseDamage = Mathf.Abs(baseDamage);

        attackSpeed = s.attackSpeed;
        militaryMul = s.militaryMul;
        economyMul = s.economyMul;
        defensiveMul = s.defensiveMul;
        wallMul = s.wallMul;
        constructionMul = s.constructionMul;
        importantMul = s.importantMul;
        leaderMul = s.leaderMul;
        if (BuffManager.Instance)
        {
            // Stored as the bonus above 1, as CompleteHandler stores it.
            SharpenSwordsDamageInc = BuffManager.Instance.GetBuffValue(!IsEnemy(), BuffID.SHARPEN_SWORDS) - 1;
        }
        duration = s.duration;
        area = s.area;
        unitType = t;
        // Current hitpoints restart at the new maximum, so reloading stats also heals the unit
        // fully.
        m_iHitpoints = maxHitpoints;
    }

    /// <summary>
    /// Looks up stats for the type and level (default -1) and loads them at most once per unit; a
    /// null lookup result still marks the unit as loaded.
    /// </summary>
    public void LoadStats(UnitTypes t, bool bUpgradeNow, int level = -1)
    {
        if (m_bLoaded)
        {
            return;
        }
        m_bLoaded = true;

        UnitLevelStat stats = UnitManager.Instance.GetUnitLevelStats(t, level);

        LoadStats(t, stats, bUpgradeNow);
    }

    public void LoadLeaderStats()
    {
        LoadLeaderStats(LeaderManager.Instance.Leader_Damage, LeaderManager.Instance.Leader_Speed, LeaderManager.Instance.Leader_Hitpoints);
    }

    /// <summary>
    /// Damage and hitpoints are scaled by the leader's buff percents and truncated, walk speed is
    /// used unchanged because speed is 1, and hitpoints are refilled. An armor scale below 1 turns
    /// mitigation on with that factor, so 0.8 makes hits deal 80 percent; 1 or more turns it off.
    /// Range, timing and multipliers come from the leader type's level 0 stats, with the same
    /// minimum attack range as LoadStats.
    /// </summary>
    public void LoadLeaderStats(int baseDamage, float walkSpeed, int maxHitpoints)
    {
        UnitTypes leaderType = LeaderManager.Instance.Leader;
        float scale = LeaderManager.Instance.GetLeaderDamageBuffPercents(leaderType);
        float hp = LeaderManager.Instance.GetLeaderHitpointsBuffPercents(leaderType);
        float speed = 1.0f;
        this.maxHitpoints = (int)(maxHitpoints * hp);
        this.baseDamage = (int)(baseDamage * scale);
        this.walkSpeed = walkSpeed * speed;
        SetNavAgentSpeed(this.walkSpeed);
        m_iHitpoints = this.maxHitpoints;
        float armorBonusScale = LeaderManager.Instance.GetLeaderArmorBuffPercents(leaderType);
        SetMitigate(armorBonusScale, armorBonusScale < 1f);

        UnitLevelStat stats = UnitManager.Instance.GetUnitLevelStats(leaderType, 0);
        if (stats != null)
        {
            AttackRange = stats.attackRange;
            if (navAgent)
            {
                if (AttackRange <= navAgent.radius)
                {
                    AttackRange = navAgent.radius + 0.2f;
                }
            }
            attackSpeed = stats.attackSpeed;
            militaryMul = stats.militaryMul;
            economyMul = stats.economyMul;
            defensiveMul = stats.defensiveMul;
            wallMul = stats.wallMul;
            constructionMul = stats.constructionMul;
            importantMul = stats.importantMul;
            duration = stats.duration;
            area = stats.area;
            unitType = leaderType;
        }
        else
        {
            Debug.LogError("Error loading stats " + leaderType.ToString(), this);
        }
    }

    /// <summary>
    /// The duration always adds to the remaining time, so repeated slows extend it, but only the
    /// first slow changes speed; the amount of a later slow is not applied while one is active.
    /// Update divides by m_fSlowAmount on expiry.
    /// </summary>
    public virtual void Slowdown(float a, float duration)
    {
        m_fSlowedTime += duration;
        if (!m_bSlowed)
        {
            walkSpeed *= a;
            m_fSlowAmount = a;
            m_bSlowed = true;
            SetNavAgentSpeed(walkSpeed);
        }
    }
    /// <summary>
    /// Applies damage unless the unit is dead, the raid manager's simulate-destroy condition holds,
    /// or a replay is running and the call is not forced. The order matters: damage-taken
    /// modifiers, then mitigation, then the player-side card buff; during a replay the recorded
    /// amount replaces all three.
    /// </summary>
    public virtual void Takehit(int hitpoints, eWeaponTypes weaponType, GameObject instigator = null, bool showMessage = true, bool forced = false)
    {
        if (m_bDead)
        {
            return;
        }
        if(RaidManager.Instance.ConditionToSimulateDestroy(true))
        {
            return;
        }

        if(ReplayManager.Instance.IsReplaying() && !forced)
        {
            return;
        }
        if (healthBar == null)
        {
            if (GUIManager.Instance != null)
            {
                healthBar = GUIManager.Instance.AddHealthBar(!m_Enemy ? Color.green : Color.red, 0, maxHitpoints, m_iHitpoints);
            }
        }

        // The unscaled amount, which replaces the scaled one in a forced call during a replay.
        int recordedHit = hitpoints;
        // Scaling applies only when the net factor is above 1: damage taken 0.5 with zombie 0
        // turns 40 into 60, while a net factor below 1 leaves the damage unchanged. Mitigation of
        // 0.8 would then turn 60 into 48.
        float bonus = 1f + EnragePotionDamageTaken - ZombiePowderDamageTaken;
        if (bonus > 1f)
        {
            hitpoints = (int)(hitpoints * bonus);
        }
        if(mitigate)
        {
            hitpoints = (int)(mitigation * hitpoints);
        }

        bool enraged = false;
        // An enraged attacker changes only the popup colour to yellow, not the damage.
        SquadMemberAI sq = instigator != null ? instigator.GetComponent<SquadMemberAI>() : null;
        if (sq)
        {
            enraged = sq.IsEnraged();
        }

        // Only player units get the card buff multiplier, rounded to the nearest whole hitpoint.
        if(!m_Enemy && CardBuffControl.instance)
        {
            float multiplier = 1f;
            CardBuffControl.instance.ApplyBuff(ref multiplier, CardBuffControl.CardBuffType.TACTICIAN);
            hitpoints = Mathf.RoundToInt(hitpoints * multiplier);
        }
        // A replayed hit was recorded after this scaling, so playback applies it as recorded.
        if (ReplayManager.Instance.IsReplaying())
        {
            hitpoints = recordedHit;
        }
        
        // The displayed amount is capped at the hitpoints the unit had, e.g. 60 damage on 25
        // hitpoints shows 25; a killing hit shows maxHitpoints instead.
        int additive_value = Mathf.Min(m_iHitpoints, hitpoints);
        // Damage to player units is shown in red, damage to enemies in white.
        Color col = !m_Enemy ? Color.red : Color.white;
        m_iHitpoints = Mathf.Clamp(m_iHitpoints - hitpoints, 0, maxHitpoints);

        if (showMessage)
        {
            if (m_iHitpoints <= 0)
            {
                additive_value = maxHitpoints;
            }

            // With additive messages, hits land on one popup while it is alive, and the amounts
            // are summed up to maxHitpoints; otherwise each hit creates its own popup.
            if (DamageMessage.useAdditiveMessages)
            {
                if (m_DamageMessageObj == null || m_DamageMessageObj.lifeTime <= 0)
                {
                    m_DamageMessageObj = DamageMessage.Init(cachedTransform, additive_value);
                    if (m_DamageMessageObj)
                    {
                        m_DamageMessageObj.SetColor(col);
                    }
                }
                else
                {
                    int newAmount = Mathf.Min(m_DamageMessageObj.currentAmount + additive_value, maxHitpoints);
                    m_DamageMessageObj.SetAmount(newAmount);
                }

                if (m_DamageMessageObj)
                {
                    if (enraged)
                    {
                        m_DamageMessageObj.SetColor(Color.yellow);
                    }
                    // A killing hit shortens the popup's life, enlarges it, slows its fade and
                    // rise, and detaches it from the unit that Remove is about to move away.
                    if (m_iHitpoints <= 0)
                    {
                        m_DamageMessageObj.lifeTime = 0.5f;
                        m_DamageMessageObj.scale = 1.25f;
                        m_DamageMessageObj.fadeOutSpeed *= 0.5f;
                        m_DamageMessageObj.speedY *= 0.25f;                        
                        m_DamageMessageObj.SetFollowTarget(null);
                    }
                }
            }
            else
            {
                DamageMessage dm = DamageMessage.Init(cachedTransform, additive_value);
                if (dm)
                {
                    dm.SetColor(col);
                }
            }
        }
        // During a replay only the recorded kill value of 99999 can kill; any other hit that would
        // reach zero leaves the unit at 1 hitpoint, so deaths happen only where the recording saw
        // them.
        if(ReplayManager.Instance.IsReplaying() && m_iHitpoints <= 0 && hitpoints < 99999)
        {
            m_iHitpoints = 1;
        }
        UpdateHealthBar();
        // A killing hit is recorded as 99999 so its replay always kills; other hits are recorded
        // with the scaled amount.
        if(ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new TakeHitUnitEvent(cachedGameObject, m_iHitpoints <= 0 ? 99999 :hitpoints, weaponType, 0));
        }
        // Death sequence: the raid counter for the unit's side, death and poof particles, the
        // leader-spawned flag for leader types, then m_bDead, Remove and finally UnitDied. Once
        // m_bDead is set, later Takehit and Heal calls return at once.
        if (m_iHitpoints <= 0)
        {
            if (!m_bDead && RaidManager.Instance != null)
            {
                if (IsEnemy())
                {
                    RaidManager.Instance.SetDefeatedDefenders(RaidManager.Instance.GetDefeatedDefenders() + 1);
                    RaidManager.Instance.EnemyDestroyed(this);
                }
                else
                {
                    RaidManager.Instance.IncreaseLostUnit(unitType);
                }
            }
            if (DeathParticle != null)
            {
                ObjectPoolManager.CreatePooledParticle(DeathParticle, cachedTransform.position, cachedTransform.rotation, 1f);
            }

            if (PoofParticle != null)
            {
                ObjectPoolManager.CreatePooledParticle(PoofParticle, cachedTransform.position, cachedTransform.rotation, 1f);
            }

            if (LeaderManager.Instance.UnitIsLeader(unitType))
            {
                SquadManager.Instance.IsLeaderSpawned = false;
            }
            
            m_bDead = true;
            Remove();

            if (UnitDied != null)
            {
                UnitDied(this);
            }
        }
        else
        {
            PlayTakeHitSound();
        }
    }

    /// <summary>
    /// Heals unless the unit is dead, already full, or a replay is running and the call is not
    /// forced. The popup shows the effective amount as negative: 30 healing at 90 of 100 shows -10,
    /// and an additive popup subtracts it from its running total.
    /// </summary>
    public virtual void Heal(int hitpoints, GameObject instigator = null, bool forced = false)
    {
        if (m_bDead)
        {
            return;
        }

        if (m_iHitpoints >= maxHitpoints)
            return;
        if (ReplayManager.Instance && ReplayManager.Instance.IsReplaying() && !forced)
        {
            return;
        }
        if (healthBar == null)
        {
            if (GUIManager.Instance != null)
            {
                healthBar = GUIManager.Instance.AddHealthBar(!m_Enemy ? Color.green : Color.red, 0, maxHitpoints, m_iHitpoints);
            }
        }

        int healing = Mathf.Min(maxHitpoints - m_iHitpoints, hitpoints);
        if (DamageMessage.useAdditiveMessages)
        {
            if (m_DamageMessageObj == null || m_DamageMessageObj.lifeTime <= 0)
            {
                m_DamageMessageObj = DamageMessage.Init(cachedTransform, -healing);
                if (m_DamageMessageObj)
                {
                    m_DamageMessageObj.SetColor(Color.green);
                    m_DamageMessageObj.speedY = 1.0f;
                }
            }
            else
            {
                int newAmount = m_DamageMessageObj.currentAmount - healing;
                m_DamageMessageObj.SetAmount(newAmount);
            }
        }
        else
        {
            DamageMessage dm = DamageMessage.Init(cachedTransform, -healing);
            if (dm)
            {
                dm.SetColor(Color.green);
                dm.speedY = 1.0f;
            }
        }
    
        m_iHitpoints = Mathf.Min(m_iHitpoints + hitpoints, maxHitpoints);
        UpdateHealthBar();
        // The recording stores the resulting hitpoint total, not the amount healed.
        if (ReplayManager.Instance && ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new HealUnitEvent(cachedGameObject, m_iHitpoints));
        }
        PlayHealingSound();
    }

    /// <summary>
    /// Returns the nearest live, active opponent within TargetingRange from the player or enemy
    /// list; only SquadMemberAI entries are considered. Air units are skipped unless
    /// targetSupplyLines is set, which both scoundrel types always force. A defensive crazy
    /// cannoneer skips stunned units, and a defensive scallywag takes the first leader it meets at
    /// any distance, subject to line of sight when checkBehindWall is set.
    /// </summary>
    protected BaseSoldierAI GetClosestUnit(bool player, bool checkBehindWall = false, bool targetSupplyLines = false)
    {
        List<BaseSoldierAI> target = null;
        if(player)
        {
            target = PlayerInstances;
        }
        else
        {
            target = EnemyInstances;
        }

        if (target == null || target.Count <= 0)
        {
            return null;
        }
        if (unitType == UnitTypes.SCOUNDRELL || unitType == UnitTypes.EVIL_SCOUNDREL)
        {
            targetSupplyLines = true;
        }

        float dist;
        BaseSoldierAI closestSoldier = null;

        int len = target.Count;
        bool defensiveScallywag = unitType == UnitTypes.DEFENSIVE_SCALLYWAG;
        bool defensiveZombie = unitType == UnitTypes.DEFENSIVE_CRAZY_CANNONEER;
        Vector3 srcPos = cachedTransform.position;
        SquadMemberAI unit;

        float minDist = float.MaxValue;
        float targetingRangeSq = TargetingRange * TargetingRange;
        for (int i = 0; i < len; i++)
        {
            unit = target[i] as SquadMemberAI;
            if (!unit)
            {
                continue;
            }
            if (!targetSupplyLines && unit.GetType() == typeof(AirUnitAI))
            {
                continue;
            }
            // Defensive units ignore defensive units waiting for a target (their Idle state).
            if (isDefensiveUnit && unit.isDefensiveUnit && unit.GetCurrentState() == SquadMemberAI.States.Idle)
            {
                continue;
            }
            if (!unit.isAlive)
            {
                continue;
            }

            if (!unit.cachedGameObject.activeInHierarchy)
            {
                continue;
            }

            if(defensiveZombie && unit.stunned)
            {
                continue;
            }

            if (defensiveScallywag && unit.IsLeader())
            {
                if (checkBehindWall && !CanSee(unit))
                {
                    continue;
                }
                closestSoldier = unit;
                break;
            }

            // Comparing the squared 2D distance with the squared range avoids a square root. The
            // line-of-sight cast runs only for a candidate that would become the new closest,
            // which keeps physics casts to a minimum.
            dist = ToolKit.SqrDistance2D(srcPos, unit.cachedTransform.position);
            if (dist > targetingRangeSq)
            {
                continue;
            }

            if (dist < minDist)
            {
                if (checkBehindWall && !CanSee(unit))
                {
                    continue;
                }
                minDist = dist;
                closestSoldier = unit;
            }
        }
        return closestSoldier;
    }

    /// <summary>
    /// Line of sight is false for a null or dead target and for one beyond TargetingRange.
    /// Otherwise a capsule of radius 0.15, from 1 unit below to 2 units above this unit, is swept
    /// toward the target over the full distance on the Buildings layer. Defensive buildings,
    /// disabled colliders and colliders without a Building component do not block; any other
    /// building does.
    /// </summary>
    protected bool CanSee(BaseSoldierAI target)
    {
        if(target == null || target.m_bDead)
        {
            return false;
        }

        float distSqr = ToolKit.SqrDistance2D(cachedTransform.position, target.cachedTransform.position);
        float targetingRangeSq = TargetingRange * TargetingRange;
        if (distSqr > targetingRangeSq)
        {
            return false;
        }
        
        Vector3 src = cachedTransform.position;
        Vector3 end = target.cachedTransform.position;
        Vector3 diff = end- src;
        float mag = diff.magnitude;
        int mask = 1 << LayerMask.NameToLayer("Buildings");
        Vector3 p1 = src + Vector3.down;
        Vector3 p2 = src + Vector3.up * 2;
        RaycastHit[] hits = Physics.CapsuleCastAll(p1, p2, 0.15f, diff.normalized, mag, mask);
        
        Collider c;
        Building building;
        DefensiveBuilding defensiveBuilding;

        for (int i = 0; i < hits.Length; i++)
        {
            c = hits[i].collider;
            if(!c || !c.enabled)
            {
                continue;
            }
            building = c.GetComponent<Building>();
            if (building != null)
            {
                defensiveBuilding = building as DefensiveBuilding;
                if(defensiveBuilding)
                {
                    continue;
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Finds the building the unit can reach soonest; defensive units never target buildings. With
    /// a nav agent, buildings are ranked by nav mesh path length over the Walkable and Wall areas;
    /// without one, by squared 2D distance. Only one branch runs in a call, so the compared values
    /// always share a unit.
    /// </summary>
    protected Building GetClosestBuilding(bool checkDistance, bool checkNavPath = false, bool checkPlayerOwned = true, bool checkAIOwned = true, bool isBeingPlaced = false)
    {
        if(isDefensiveUnit)
        {
            return null;
        }

        List<Building> toCheckBuildings = Building.AllInstances;
        if(toCheckBuildings.Count <= 0)
        {
            return null;
        }
        int mask = 1 << UnityEngine.NavMesh.GetAreaFromName("Walkable");
        mask |= 1 << (UnityEngine.NavMesh.GetAreaFromName("Wall")& 31);

        UnityEngine.NavMeshPath path = new UnityEngine.NavMeshPath();
        Building building;
        Vector3 srcPos = cachedTransform.position;
        Vector3 otherPos;
        float minDist = float.MaxValue;
        float dist, targetingRangeSq = TargetingRange * TargetingRange;
        Building closestBuilding = null;
        bool checkPlayerOrig = checkPlayerOwned;
        bool checkAIOrig = checkAIOwned;
        float dist2 = 0f;
        bool validNav = navAgent != null;
        for (int i = 0; i < toCheckBuildings.Count; i++)
        {
            building = toCheckBuildings[i];
            if(building == null)
            {
                continue;
            }
            // Brawl mermaid buildings, inactive buildings and, unless one is being placed,
            // non-attackable buildings are never candidates.
            if (building.buildingType == eBuildingType.BRAWL_MERMAID)
            {
                continue;
            }
            if (!building.cachedGameObject.activeInHierarchy)
            {
                continue;
            }
            // For an enemy unit, a controlled building inverts both ownership filters. Example:
            // with checkPlayerOwned true and checkAIOwned false, a controlled enemy building
            // passes while a controlled player building is skipped. The original filters are
            // restored for the next building.
            if (m_Enemy && building.IsControlled)
            {
                checkPlayerOwned = !checkPlayerOrig;
                checkAIOwned = !checkAIOrig;
            }
            else
            {
                checkPlayerOwned = checkPlayerOrig;
                checkAIOwned = checkAIOrig;
            }
            if (!isBeingPlaced && !building.Attackable(false))
            {
                continue;
            }
            if (building.enemyBuilding && !checkAIOwned)
            {
                continue;
            }
            if (!building.enemyBuilding && !checkPlayerOwned)
            {
                continue;
            }
            // Destroyed buildings are skipped, walls too when a nav path is requested, and
            // defensive buildings below.
            if (building.Destroyed || checkNavPath == true && building.buildingClass == eBuildingClass.WALL)
            {
                continue;
            }
            if (building.GetComponent<DefensiveBuilding>() != null)
            {
                continue;
            }

            otherPos = building.cachedTransform.position;

            dist = Mathf.Infinity;
            if (validNav)
            {
                // Along nav mesh
                UnityEngine.NavMeshHit hitInfo;
                // The building position is snapped to the nav mesh, first within 0.25 units and
                // then within 4; a building with no nav mesh within 4 units is skipped.
                if(!UnityEngine.NavMesh.SamplePosition(otherPos, out hitInfo, 0.25f, mask) && 
                !UnityEngine.NavMesh.SamplePosition(otherPos, out hitInfo, 4f, mask))
                {
                    continue;
                }
                otherPos = hitInfo.position;
                // This range check uses the straight-line distance to the snapped point, while the
                // ranking below uses the path length.
                if (checkDistance)
                {
                    dist2 = ToolKit.SqrDistance2D(srcPos, otherPos);
                    if (dist2 > targetingRangeSq)
                    {
                        continue;
                    }
                }
                if (!UnityEngine.NavMesh.CalculatePath(srcPos, otherPos, mask, path))
                {
                    continue;
                }
                if (path.status == UnityEngine.NavMeshPathStatus.PathInvalid)
                {
                    continue;
                }
                dist = ToolKit.GetPathLength(path);
            }
            else
            {
                // Along y=0 plane
                dist = ToolKit.SqrDistance2D(srcPos, otherPos);
                if (checkDistance && dist > targetingRangeSq)
                {
                    continue;
                }
            }

            if (dist < minDist )
            {
                minDist = dist;
                closestBuilding = building;
            }

            // An enemy unit that passes a controlled building sets attackControlledTower and picks
            // that building at any distance; if several pass, the last one in the list wins.
            if(building.IsControlled && m_Enemy)
            {
                attackControlledTower = true;
                closestBuilding = building;
            }
        }

        return closestBuilding;

    }

    /// <summary>
    /// A signed change clamped to 0..maxHitpoints. Unlike Takehit, it shows no popup and neither
    /// runs the death sequence nor sets m_bDead; the recording stores the resulting total.
    /// </summary>
    public virtual void AddHitpoints(int add, bool forced = false)
    {
        if (ReplayManager.Instance.IsReplaying() && !forced)
        {
            return;
        }
        int val = Mathf.Clamp(m_iHitpoints + add, 0, maxHitpoints);
        m_iHitpoints = val;

        if (ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new HealUnitEvent(cachedGameObject, m_iHitpoints));
        }
        UpdateHealthBar();
    }

    public void UpdateHealthBar()
    {
        if (healthBar != null)
        {
            healthBar.UpdateBar(m_iHitpoints);
        }
    }

    internal void SetEnragePotionInc(float damageInc, float damageTaken)
    {
        EnragePotionDamageInc = damageInc;
        EnragePotionDamageTaken = damageTaken;
    }

    /// <summary>
    /// The damage increase is stored as the bonus above 1, and damage taken as given. As with
    /// Slowdown, the duration accumulates but the speed multiplier applies only when the effect
    /// starts; Update reverses it and clears both damage values on expiry.
    /// </summary>
    internal void SetZombiePowderInc(float powderInc, float powderTaken, float spdInc, float duration)
    {
        ZombiePowderDamageInc = powderInc - 1;
        ZombiePowderDamageTaken = powderTaken;
        
        m_fZombiedTime += duration;
        if (!m_bZombied)
        {
            walkSpeed *= spdInc;
            m_fZombieSpeedMul = spdInc;
            m_bZombied = true;
            SetNavAgentSpeed(walkSpeed);
        }
    }

    /// <summary>
    /// The mitigation factor matters only while mitigate is true; turning it off resets the factor
    /// to 1.
    /// </summary>
    public void SetMitigate(float i, bool b)
    {
        mitigate = b;
        if(mitigate)
        {
            mitigation = i;
        }
        else
        {
            mitigation = 1f;
        }
    }

    /// <summary>
    /// A call while already stunned is ignored, so it neither extends nor shortens the current
    /// stun.
    /// </summary>
    public void SetStunned(float duration)
    {
        if(!stunned)
        {
            StartCoroutine(C_SetStunned(duration));
        }
    }

    /// <summary>
    /// Time.time at which the current stun ends.
    /// </summary>
    private float m_StunEndTime;

    /// <summary>
    /// Holds the unit stunned for the duration; clearing the flag early (UnStun) ends the wait.
    /// </summary>
    private System.Collections.IEnumerator C_SetStunned(float duration)
    {
        stunned = true;
        m_StunEndTime = Time.time + duration;
        while (stunned && Time.time < m_StunEndTime)
        {
            yield return null;
        }
        stunned = false;
    }

    /// <summary>
    /// Disabling the component stops Update and LateUpdate, so the slow and zombie timers and the
    /// health bar position freeze while the unit cheers.
    /// </summary>
    public virtual void StartCheering()
    {
        if (ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new CheerUnitEvent(cachedGameObject));
        }
        cheering = true;
        if (anims)
        {
            anims.PlayCheer();
        }
        enabled = false;
    }

    /// <summary>
    /// Acts only when the agent is enabled and has a path; with clearPath false the path is kept,
    /// so a later Resume continues along it.
    /// </summary>
    public virtual void StopCurrentPath(bool clearPath = true)
    {
        if (navAgent == null)
        {
            return;
        }

        if (navAgent.enabled && navAgent.hasPath)
        {
            navAgent.Stop();
            if (clearPath)
            {
                navAgent.ResetPath();
            }
        }
    }

    public bool ignoringWalls = false;
    /// <summary>
    /// Switches the agent's area mask between the two static masks built in Awake.
    /// </summary>
    public void IgnoreWalls(bool ignore)
    {
        ignoringWalls = ignore;
        if(navAgent)
        {
            navAgent.areaMask = ignore ? m_NavMeshLayerWithWalls : m_NavMeshLayer;
        }
    }

    /// <summary>
    /// An agent off the nav mesh is first warped to the nearest point within 10 units, walls
    /// included; if there is none, an error is logged and the destination is still set. With
    /// isOrder false the path is set but the agent is stopped until resumed. Returns the agent's
    /// SetDestination result.
    /// </summary>
    public virtual bool SetDestination(Vector3 dest, bool isOrder = true)
    {
        if (navAgent == null)
        {
            return false;
        }

        if (!navAgent.isOnNavMesh)
        {
            UnityEngine.NavMeshHit hit;
            if (UnityEngine.NavMesh.SamplePosition(cachedTransform.position, out hit, 10f, m_NavMeshLayerWithWalls))
            {
                navAgent.Warp(hit.position);
            }
            else
            {
                Vector3 pos;
                Debug.LogError("Unit not on navmesh " + name + " pos:" + (pos= cachedTransform.position).ToString(), this);
            }
        }


        bool hasPath = navAgent.SetDestination(dest);
        
        if(!isOrder)
        {
            navAgent.Stop();
        }
        else
        {
            navAgent.Resume();
        }        

        if (ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new MoveToUnitEvent(cachedGameObject, dest, isOrder));
        }
        return hasPath;
    }

    public string TakehitSounds;
    public string AttackSounds;
    public string BuildingAttackSounds;
    public string SpawnSounds;
    public string HealingSounds;

    public void PlayTakeHitSound()
    {
        PlaySound(TakehitSounds, ref m_ListTakeHitSounds, 1f, SoundInterruptType.DontInterrupt);
    }

    /// <summary>
    /// Building attacks fall back to the normal attack sounds when no building prefix is set.
    /// </summary>
    public void PlayAttackSound(bool building = false)
    {
        if (building && !string.IsNullOrEmpty(BuildingAttackSounds))
        {
            PlaySound(BuildingAttackSounds, ref m_ListBuildingAttackSounds, 1f, SoundInterruptType.DontInterrupt);
        }
        else
        {
            PlaySound(AttackSounds, ref m_ListAttackSounds, 1f, SoundInterruptType.DontInterrupt);
        }
    }

    public void PlaySpawnSound()
    {
        PlaySound(SpawnSounds, ref m_ListSpawnSounds, 1, SoundInterruptType.DontCare);
    }

    public void PlayHealingSound()
    {
        PlaySound(HealingSounds, ref m_ListHealingSounds, 1f, SoundInterruptType.DontInterrupt);
    }

    List<string> m_ListAttackSounds;
    List<string> m_ListBuildingAttackSounds;
    List<string> m_ListTakeHitSounds;
    List<string> m_ListSpawnSounds;
    List<string> m_ListHealingSounds;
    /// <summary>
    /// Each sound kind has its own clip-name list, filled from AudioManager on first use and passed
    /// by ref so the cache field gets assigned. A prefix with no clips leaves an empty, non-null
    /// list, so it is not looked up again. Random.Range with ints excludes the upper bound, so
    /// every index is valid.
    /// </summary>
    protected void PlaySound(string prefix, ref List<string> clips, float volume = 1.0f, SoundInterruptType t = SoundInterruptType.DontCare)
    {
        if(AudioManager.sharedInstance == null)
        {
            return;
        }
        if(string.IsNullOrEmpty(prefix))
        {
            return;
        }
        if (clips == null)
        {
            clips = new List<string>();
            AudioManager.sharedInstance.GetAudioClipNames(prefix, ref clips);
        }
        if(clips != null && clips.Count > 0)
        {
            int id = UnityEngine.Random.Range(0, clips.Count);
            AudioManager.sharedInstance.playSfx(clips[id], volume, t);
        }
    }
}
