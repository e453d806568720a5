/*
 * Manages one squad of soldiers as a single unit. It keeps the member list and derives a shared
 * median position, a health fraction and a leader from it whenever members change or each frame.
 * It also decides which target the whole squad pursues. Targets come from three sources held as
 * TargetObjective values: an override, a user tap, and an AI pick made by the leader. GetTarget
 * resolves them in that order of priority. Member tint, the HUD button, the map marker and the
 * reticle all follow the squad's color, or its attack group's color while it is in a group.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Squad : MonoBehaviour
{
    public static int s_SquadIndex;

    /// <summary>
    /// Backing store for attackGroup; change it only through the property, so the old group drops
    /// this squad and the colors refresh.
    /// </summary>
    [System.NonSerialized]
    private AttackGroup m_AttackGroup;
    /// <summary>
    /// Sent as text with every CardRetarget event that SetUserTarget raises.
    /// </summary>
    internal eCardName m_CardName;
    // False for squads placed by tapping the ground.
    internal bool m_IsLfSquad;
    /// <summary>
    /// Highest-ranked active, living member as chosen by ReAssignHighestSquadMember, or null when
    /// none qualify; it plays the squad's voice lines and supplies AI targets.
    /// </summary>
    private SquadMemberAI leaderAI;
    /// <summary>
    /// Starts true and is cleared at the end of each accepted SetUserTarget, so the first order
    /// raises no retarget event and later orders do.
    /// </summary>
    internal bool userTargetChanged = true;
    /// <summary>
    /// Sum of the hitpoints added through AddMember; RemoveMember never lowers it, so Health drops
    /// as members leave.
    /// </summary>
    private int maxHitpoints;

    public List<SquadMemberAI> m_Members = new List<SquadMemberAI>();

    /// <summary>
    /// Shared by every squad and loaded by the first CreateTargetReticle that passes its checks;
    /// until then ShowTargetReticle returns null.
    /// </summary>
    private static GameObject targetReticlePrefab;
    /// <summary>
    /// One reticle object per squad, created lazily and reused for every later target.
    /// </summary>
    private GameObject targetReticleInstance;
    private TargetReticle targetReticle;
    /// <summary>
    /// This squad's own AI pick; the aiTarget getter may return the master squad's pick instead.
    /// </summary>
    private TargetObjective aiTargetObjective;

    public TargetObjective userTarget;
    public TargetObjective overrideTarget;

    /// <summary>
    /// Radius around the tapped ground point that is searched for an enemy soldier, then a
    /// building, when the tap itself did not hit a usable target.
    /// </summary>
    public float userTargetSearchRange = 1;

    private Color squadColor;

    private bool isFlashing;

    private SquadMarker m_SquadMarker;

    [HideInInspector]
    public SquadButton m_Button;

    /// <summary>
    /// Created in Awake as a child of the squad and moved to SquadPosition every LateUpdate;
    /// OnDisable stops the camera if it follows this object.
    /// </summary>
    private Transform squadCenter;

    private Vector3 squadPosition;

    private float squadHealth;

    /// <summary>
    /// False after Awake and set true by the first accepted user order.
    /// </summary>
    private bool hasMoved;
    private bool isEnemySquad;

    private bool isReadyForExtraction;
    /// <summary>
    /// Per-squad material copies made by MergeChildren; RefreshColor and the flashing coroutine
    /// tint only these, so nothing is tinted before MergeChildren runs.
    /// </summary>
    private List<Material> materials = new List<Material>();

    /// <summary>
    /// Set by Retreat; while true, user, override and AI targets are all refused.
    /// </summary>
    private bool isRetreating;

    /// <summary>
    /// A value of -1 means not computed yet. The first Awake sets it, and every squad and
    /// TargetObjective NavMesh query reuses it.
    /// </summary>
    private static int g_NavMeshWalkableAreaMask = -1;

    public AttackGroup attackGroup
    {
        get { return m_AttackGroup; }
        set
        {
            // Assigning the current group again does nothing, so the button and colors are not
            // touched.
            if (m_AttackGroup == value)
                return;

            // The old group is told first, while m_AttackGroup still points at it.
            if (m_AttackGroup)
                m_AttackGroup.RemoveSquad(this);

            // Enable/Disable ClearAttackGroup button.
            if (m_Button && m_Button.m_ClearAttackGroupButton)
                NGUITools.SetActive(m_Button.m_ClearAttackGroupButton.gameObject, value != null);

            // RefreshColor must follow the assignment because SquadColor reads the group's color.
            m_AttackGroup = value;
            RefreshColor();
        }
    }

    public void AddMember(SquadMemberAI squadMember, bool addToMaxHitpoints = true)
    {
        // The Contains check keeps each member in the list at most once.
        if (!m_Members.Contains(squadMember))
            m_Members.Add(squadMember);

        // Members copy the squad's enemy flag at the moment they are added; calling SetEnemy later
        // leaves earlier members unchanged.
        squadMember.SetEnemy(IsEnemy);
        squadMember.SetSquad(this);

        // Parenting under the squad makes the member a child that MergeChildren can merge.
        squadMember.cachedTransform.parent = transform;

        if (addToMaxHitpoints)
            maxHitpoints += squadMember.maxHitpoints;

        // The count is taken after the add; for example, a squad named "S" gaining its third
        // member gets "S_<unitType>_3".
        squadMember.name = name + "_" + squadMember.unitType + "_" + m_Members.Count;

        if (squadMember.IsLeader())
            SquadManager.Instance.SetLeader(squadMember);

        // Health and leader both depend on the member list, so they are recomputed on every add.
        UpdateHP();
        ReAssignHighestSquadMember();
    }

    public void RemoveMember(SquadMemberAI squadMember)
    {
        if (!m_Members.Contains(squadMember))
            return;

        // Without a SquadManager the member is left in the list and nothing else changes.
        if (SquadManager.Instance == null)
            return;

        // If the global leader is leaving, it is cleared and the HUD is told before the list
        // changes.
        if (SquadManager.Instance.GetLeader() == squadMember)
        {
            SquadManager.Instance.SetLeader(null);

            HUDPanel hud = HUDPanel.instance;
            if (hud != null)
                hud.OnSquadLeaderDeath();
        }

        m_Members.Remove(squadMember);
        // The member's avatar is removed from the squad button whatever its rank.
        RemoveLeaderAvatar(squadMember.unitType);

        ReAssignHighestSquadMember();

        // IsDead means the list is empty. Leaving the group goes through the attackGroup setter.
        // The final SetActive(false) triggers OnDisable, which removes the squad from SquadManager
        // and destroys its marker and button.
        if (IsDead())
        {
            attackGroup = null;
            HideTargetReticle();
            transform.position = new Vector3(-2000, -2000, -2000);
            gameObject.name += "_DESTROYED";
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Scans active, living members and keeps the one with the highest rank value; if none qualify,
    /// leaderAI becomes null.
    /// </summary>
    public void ReAssignHighestSquadMember()
    {
        SquadMemberAI member = null;
        // A member needs a rank above -100 to be chosen at all.
        var currentRankValue = -100;

        for (int i = 0; i < m_Members.Count; i++)
        {
            var m = m_Members[i];
            if (m == null || !m.isAlive)
                continue;

            if (!m.cachedGameObject.activeInHierarchy)
                continue;

            var ranked = UnitManager.Instance.getRankValueForUnit(m.unitType);

            // The comparison is strict, so on a tie the member earlier in the list stays leader.
            if (ranked > currentRankValue)
            {
                member = m;
                currentRankValue = ranked;
            }
        }

        leaderAI = member;
    }

    public int GetMemberCount()
    {
        return this.m_Members.Count;
    }

    public SquadMemberAI GetMemberAt(int index)
    {
        // Only an index at or past Count is checked, and it returns null instead of throwing.
        if (index >= this.m_Members.Count)
        {
            return null;
        }

        return this.m_Members[index];
    }

    public bool IsDead()
    {
        // Counts list entries only; a squad whose members are all dead but still listed is not
        // dead.
        return m_Members.Count == 0;
    }

    /// <summary>
    /// Places the shared reticle at the objective and starts the tracker that hides it later;
    /// returns null when there is nothing to show.
    /// </summary>
    protected TargetReticle ShowTargetReticle(TargetObjective targetObjective)
    {
        if (targetObjective == null || !targetObjective.IsValid)
            return null;

        // The prefab stays null for enemy squads, replays and non-hostile levels, because
        // CreateTargetReticle returns early in those cases.
        if (targetReticlePrefab == null)
            return null;

        // Instantiate one if we have none.
        if (targetReticleInstance == null)
        {
            targetReticleInstance = GameObject.Instantiate(targetReticlePrefab) as GameObject;
            targetReticleInstance.name += " " + name;
        }

        if (targetReticleInstance == null)
            return null;

        if (targetReticle == null)
        {
            targetReticle = targetReticleInstance.GetComponent<TargetReticle>();
        }

        // An instance without a TargetReticle component is hidden and treated as no reticle.
        if (targetReticle == null)
        {
            targetReticleInstance.SetActive(false);
            return null;
        }

        // Ground positions get the move style; object targets get the attack style.
        targetReticle.Type =
            targetObjective.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position ?
            TargetReticle.ReticleType.MOVE : TargetReticle.ReticleType.ATTACK;

        targetReticle.SetColor(SquadColor);

        Transform target = targetReticle.cachedTransform;
        // Detached first because the enemy branch of SetUserTarget parents the reticle to the
        // enemy, and a new target must not stay tied to the old one.
        target.parent = null;

        Vector3 pos = targetObjective.TargetPosition;
        ToolKit.DropToGround(ref pos);
        target.position = pos;
        // A random yaw between -180 and 180 degrees gives each placement a different orientation.
        target.rotation = Quaternion.Euler(0, Random.Range(-180f, 180f), 0);

        targetReticle.Show();

        // The tracker loop exits at once if one is already running, guarded by isCoroutineRunning.
        StopCoroutine(HideTargetReticleWhenOutOfRange());
        StartCoroutine(HideTargetReticleWhenOutOfRange());

        return targetReticle;
    }

    public void HideTargetReticle()
    {
        if (targetReticle == null)
            return;

        targetReticle.Hide();
    }

    /// <summary>
    /// While in a group with a master squad, every member squad reads the master's AI target.
    /// </summary>
    public TargetObjective aiTarget
    {
        get
        {
            if (attackGroup && attackGroup.masterSquad)
                return attackGroup.masterSquad.aiTargetObjective;
            return aiTargetObjective;
        }

        // The setter always writes this squad's own field, even when the getter returns the
        // master's target.
        set { aiTargetObjective = value; }
    }

    public Transform centerObject
    {
        get { return squadCenter; }
    }

    private void SetCenterObject(Transform transform)
    {
        squadCenter = transform;
    }

    /// <summary>
    /// Returns the median position of all the squad members' current positions.
    /// </summary>
    /// <value>The squad position.</value>
    public Vector3 SquadPosition
    {
        get { return squadPosition; }
    }

    private void SetSquadPosition(Vector3 position)
    {
        squadPosition = position;
    }

    /// <summary>
    /// Computes a per-axis median. Each coordinate is sorted on its own, so the result may match no
    /// single member's position.
    /// </summary>
    public void RefreshSquadPosition()
    {
        if (m_Members.Count == 0)
            return;

        int containerSize;

        List<float> xbuf = new List<float>(m_Members.Count);
        List<float> ybuf = new List<float>(m_Members.Count);
        List<float> zbuf = new List<float>(m_Members.Count);

        int i, l;
        for (i = 0, l = m_Members.Count; i < l; i++)
        {
            SquadMemberAI m = m_Members[i];

            // Dead or inactive members take no part in the median.
            if (m == null || !m.isAlive)
                continue;

            if (!m.cachedGameObject.activeInHierarchy)
                continue;

            Vector3 pos = m.cachedTransform.position;
            xbuf.Add(pos.x);
            ybuf.Add(pos.y);
            zbuf.Add(pos.z);
        }

        containerSize = xbuf.Count;
        int medIndex = containerSize / 2;
        // With a single value there is nothing to sort.
        if (containerSize > 1)
        {
            xbuf.Sort();
            ybuf.Sort();
            zbuf.Sort();
        }

        Vector3 spt;
        // Odd count example: x values 5, 1, 3 sort to 1, 3, 5; medIndex 1 gives 3. With a count of
        // zero neither branch runs, and the method returns without moving the center.
        if (containerSize == 1 || containerSize % 2 != 0)
        {
            spt = new Vector3(xbuf[medIndex], ybuf[medIndex], zbuf[medIndex]);
        }
        else if (containerSize > 1)
        {
            // Even count example: x values 1, 2, 4, 8 give medIndex 2, so x is (4 + 2) * 0.5 = 3.
            spt = new Vector3(
                    (xbuf[medIndex] + xbuf[medIndex - 1]) * 0.5f,
                    (ybuf[medIndex] + ybuf[medIndex - 1]) * 0.5f,
                    (zbuf[medIndex] + zbuf[medIndex - 1]) * 0.5f
                    );
        }
        else
            return;

        SetSquadPosition(spt);
        if (centerObject)
            centerObject.position = SquadPosition;
    }

    public float Health
    {
        get { return squadHealth; }
    }

    private void SetHealth(float hp)
    {
        squadHealth = hp;
    }

    /// <summary>
    /// Stores the live hitpoint total of active members as a fraction of maxHitpoints.
    /// </summary>
    public void UpdateHP()
    {
        // With no recorded maximum, the squad reports full health rather than dividing by zero.
        if (maxHitpoints == 0)
        {
            SetHealth(1f);
            return;
        }

        int hp = 0;
        for (var i = 0; i < m_Members.Count; i++)
        {
            var m = m_Members[i];
            // Only inactive members are skipped here; there is no isAlive check.
            if (!m)
                continue;

            if (!m.cachedGameObject.activeInHierarchy)
                continue;

            hp += m.m_iHitpoints;
        }

        // Example: with maxHitpoints 300 and active members at 80 and 100, health is 180 / 300 =
        // 0.6; the clamp keeps the result within 0 to 1.
        SetHealth(Mathf.Clamp01((float)hp / (float)maxHitpoints));
    }

    public Color SquadColor
    {
        // A group's color replaces the squad's own color for the button, tints and reticle.
        get
        {
            if (attackGroup)
                return attackGroup.groupColor;
            return squadColor;
        }

        set
        {
            squadColor = value;
            // Alpha is forced to 1; RefreshColor applies its own alpha to materials.
            squadColor.a = 1;
            RefreshColor();
        }
    }

    /// <summary>
    /// Keeps the reticle in step with the user target and hides it once that target is cleared,
    /// becomes invalid, or the squad dies.
    /// </summary>
    IEnumerator HideTargetReticleWhenOutOfRange()
    {
        // A second start while a loop is running exits at once, so only one tracker runs per
        // squad.
        if (isCoroutineRunning)
            yield break;

        isCoroutineRunning = true;

        // Waits one frame before the first check.
        yield return null;

        // The loop lasts as long as a user target exists; ResetUserTarget setting it to null ends
        // it on the next frame.
        while (userTarget != null)
        {
            if (userTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
            {
                if (!userTarget.IsValid)
                    break;

                // Only soldier targets are followed each frame; for buildings and ground positions
                // the reticle stays where it was placed.
                if (userTarget.soldier)
                {
                    targetReticle.cachedTransform.position = userTarget.TargetPosition;
                }
            }

            if (IsDead())
                break;

            yield return null;
        }

        HideTargetReticle();
        isCoroutineRunning = false;
    }

    public void Awake()
    {
        // Creates the center object only if none is set, then parents it under the squad.
        if (centerObject == null)
        {
            GameObject obj = new GameObject("Squad Center");
            SetCenterObject(obj.transform);
        }
        centerObject.parent = transform;

        if (g_NavMeshWalkableAreaMask == -1)
        {
            // Shifts 1 by the area index returned for "Walkable" to get the mask bit.
            g_NavMeshWalkableAreaMask = (1 << NavMesh.GetAreaFromName("Walkable"));
        }

        // Starts with no targets and not moved, so the first Update can pick an AI target.
        aiTarget = null;
        userTarget = null;
        overrideTarget = null;

        SetHasMoved(false);
    }

    /// <summary>
    /// Loads the reticle prefab and creates the map marker, but only for friendly squads in hostile
    /// levels outside replays.
    /// </summary>
    private void CreateTargetReticle()
    {
        if (isEnemySquad)
            return;

        if (ReplayManager.Instance.IsReplaying())
            return;

        if (!GameManager.Instance.CurrentLevel.IsHostile())
            return;

        if (targetReticlePrefab == null)
        {
            // Stored in the static field, so the load happens once for all squads.
            targetReticlePrefab = Resources.Load("Misc/TargetReticle") as GameObject;
        }

        CreateSquadMarker();
    }

    void OnDisable()
    {
        if (SquadManager.Instance != null)
        {
            SquadManager.Instance.RemoveSquad(this);
        }

        RemoveSquadMarker();

        if (m_Button != null)
        {
            // The button is removed from the grid before it is destroyed, and the reference is
            // cleared so CreateButton can make a new one.
            UIGrid grid = EnemyStronghold.instance ? EnemyStronghold.instance.squadButtons : null;
            if (grid)
                grid.RemoveChild(m_Button.transform);
            GameObject.Destroy(m_Button.gameObject);
            m_Button = null;
        }

        // The camera stops following only when it follows this squad's center.
        if (RtsCamera.instance && RtsCamera.instance.FollowTarget == centerObject)
            RtsCamera.instance.EndFollow();
    }

    /// <summary>
    /// Merges child meshes and gives each merged renderer its own material copy, so tinting this
    /// squad leaves other squads that share the material unchanged.
    /// </summary>
    public void MergeChildren()
    {
        MeshMerger mm = gameObject.AddComponent<MeshMerger>();
        mm.OptimizeChildren(true);

        materials.Clear();
        for (int i = 0; i < mm.MergedMeshRenderers.Count; ++i)
        {
            SkinnedMeshRenderer smr = mm.MergedMeshRenderers[i];
            Material m = Object.Instantiate(smr.material) as Material;
            smr.material = m;
            materials.Add(m);
        }

        RefreshColor();
    }

    /// <summary>
    /// Called after members are added. The leader must already be assigned for the spawn sound to
    /// play, and the position is computed before the marker is created.
    /// </summary>
    public void OnSpawn()
    {
        if (leaderAI != null)
        {
            leaderAI.PlaySpawnSound();
        }

        if (m_Button)
            m_Button.SquadCreated();

        RefreshSquadPosition();
        CreateTargetReticle();

        for (int i = 0; i < m_Members.Count; ++i)
        {
            SquadMemberAI m = m_Members[i];
            if (!m)
                continue;

            // Every member starts at its normal walk speed.
            m.SetNavAgentSpeed(m.walkSpeed);
        }
    }

    public void OnActivate()
    {
        if (leaderAI != null)
        {
            leaderAI.PlayActivationSound();
        }

        // FlashColorWhileActive runs until OnDeactivate clears isFlashing.
        StartCoroutine(FlashColorWhileActive());
    }

    public void OnDeactivate()
    {
        // Both flashing loops check this flag each step, then restore normal colors.
        isFlashing = false;
    }

    public void CreateSquadMarker()
    {
        // Each squad has at most one marker.
        if (m_SquadMarker != null)
            return;
        m_SquadMarker = GUIManager.Instance.AddSquadMarker();
        m_SquadMarker.squad = this;
        m_SquadMarker.name = name + " Marker";
        m_SquadMarker.UpdateInstance();
    }

    public void RemoveSquadMarker()
    {
        if (m_SquadMarker)
        {
            Destroy(m_SquadMarker.gameObject);
            m_SquadMarker = null;
        }
    }

    public bool HasMoved
    {
        get { return hasMoved; }
    }

    private void SetHasMoved(bool value)
    {
        hasMoved = value;
    }

    public bool IsEnemy
    {
        get { return isEnemySquad; }
    }

    private void SetIsEnemy(bool value)
    {
        isEnemySquad = value;
    }

    /// <summary>
    /// One-way; there is no call that sets the flag back to false.
    /// </summary>
    public void SetEnemy()
    {
        SetIsEnemy(true);
    }

    public bool IsReadyForExtraction
    {
        get { return isReadyForExtraction; }
    }

    private void SetReadyForExtraction(bool value)
    {
        isReadyForExtraction = value;
    }

    public bool IsRetreating
    {
        get { return isRetreating; }
    }

    private void SetIsRetreating(bool value)
    {
        isRetreating = value;
    }

    /// <summary>
    /// Once every active, living member is waiting for orders, a ground-position user target is
    /// dropped. Object targets are kept because the reset is called in safe mode.
    /// </summary>
    public void CheckForUnitsWaiting()
    {
        // Starts true, so a squad with no active, living members also counts as all waiting.
        bool all = true;

        for (int i = 0; i < m_Members.Count; ++i)
        {
            SquadMemberAI m = m_Members[i];
            if (m == null || !m.isAlive)
                continue;

            if (!m.cachedGameObject.activeInHierarchy)
                continue;

            if (m.GetCurrentState() != SquadMemberAI.States.WaitForOrders)
            {
                all = false;
                break;
            }
        }

        if (all)
            ResetUserTarget(true);
    }

    /// <summary>
    /// Dead squads and non-hostile levels do nothing. The waiting check still runs during replays,
    /// but AI retargeting does not.
    /// </summary>
    public void Update()
    {
        if (IsDead())
            return;

        if (GameManager.Instance == null || !GameManager.Instance.CurrentLevel.IsHostile())
            return;

        CheckForUnitsWaiting();
        if (ReplayManager.Instance.IsReplaying())
            return;

        RecalculateAiTarget();
    }

    public void LateUpdate()
    {
        // Runs after the members moved in Update, so the center reflects this frame's positions.
        RefreshSquadPosition();
    }

    /// <summary>
    /// Lowest original walk speed over all listed members, including inactive or dead ones;
    /// float.MaxValue when the list has no non-null entries.
    /// </summary>
    public float SlowestSpeed
    {
        get
        {
            float defaultSpeed = float.MaxValue;

            for (var i = 0; i < m_Members.Count; i++)
            {
                var m = m_Members[i];

                if (!m)
                    continue;

                if (m.OriginalWalkSpeed < defaultSpeed)
                    defaultSpeed = m.OriginalWalkSpeed;
            }

            return defaultSpeed;
        }
    }

    /// <summary>
    /// Shortest attack range among active members; float.MaxValue when none are active.
    /// </summary>
    public float AttackRange
    {
        get
        {
            var attackRange = float.MaxValue;

            for (var i = 0; i < m_Members.Count; i++)
            {
                var m = m_Members[i];

                if (!m)
                    continue;

                if (!m.cachedGameObject.activeInHierarchy)
                    continue;

                if (m.AttackRange < attackRange)
                    attackRange = m.AttackRange;
            }

            return attackRange;
        }
    }

    /// <summary>
    /// Turns a tap into a user target: an enemy building, a live enemy soldier, or a walkable
    /// ground point. It then shows the reticle, plays a voice line and sends active members into
    /// FindPath.
    /// </summary>
    public void SetUserTarget(GameObject gonew, bool ignoreReplay = false)
    {
        // The object under the touch takes precedence over the passed object.
        GameObject hitObject = TouchManager.Instance.hitObject;
        if (hitObject == null)
            hitObject = gonew;

        if (hitObject == null)
            return;

        if (!GameManager.Instance.CurrentLevel.IsHostile() || ReplayManager.Instance.IsReplaying() || !enabled)
            return;

        if (IsDead())
            return;

        if (IsEnemy)
            return;

        if (IsRetreating)
            return;

        if (hitObject == null)
            return;

        // When the ground ray hit nothing, the release point is dropped to the ground instead.
        Vector3 groundPoint = TouchManager.Instance.HitPointGround;
        if (TouchManager.Instance.HitDataGround.collider == null)
        {
            groundPoint = TouchManager.Instance.HitPointOnRelease;
            ToolKit.DropToGround(ref groundPoint);
        }

        Building hitBuilding = hitObject.GetComponent<Building>();
        BaseSoldierAI hitSoldier = hitObject.GetComponent<BaseSoldierAI>();
        Building building = hitBuilding;
        BaseSoldierAI enemy = hitSoldier;

        // A tapped friendly, unattackable or destroyed building is discarded, and so is a friendly
        // or dead soldier.
        if (building)
        {
            if (!building.enemyBuilding || !building.Attackable() || building.Destroyed)
                building = null;
        }
        if (enemy)
        {
            if (!enemy.m_Enemy || !enemy.isAlive)
                enemy = null;
        }

        // Check if there is building or enemy soldier near the hit point.
        if (building == null && enemy == null)
        {
            // A nearby enemy soldier is preferred, and buildings are searched only when no enemy
            // is found within userTargetSearchRange.
            enemy = SquadManager.Instance.GetClosestEnemyUnitFromPosition(groundPoint, userTargetSearchRange);
            if (!enemy)
            {
                building = SquadManager.Instance.GetClosestBuildingFromPosition(groundPoint, userTargetSearchRange);
            }
        }

        if (building != null && building.Attackable() && !building.Destroyed)
        {
            ResetOverrideTarget();

            // Re-tapping the current target's position returns here, before any sound, event or
            // state change.
            if (userTarget != null && building.cachedGameObject.transform.position == userTarget.TargetPosition)
                return;

            userTarget = new TargetObjective(building.cachedGameObject);

            // This is the only branch where ignoreReplay suppresses the event.
            if (!userTargetChanged && !ignoreReplay)
                PirateEventCreator.CardRetarget(m_CardName.ToString(), PirateEventCreator.CardAction.RETARGETED.ToString(), building.buildingType.ToString());

            ShowTargetReticle(userTarget);
        }
        else if (enemy != null && enemy.isAlive)
        {
            ResetOverrideTarget();

            if (userTarget != null && enemy.cachedGameObject.transform.position == userTarget.TargetPosition)
                return;

            userTarget = new TargetObjective(enemy.cachedGameObject);

            if (!userTargetChanged)
                PirateEventCreator.CardRetarget(m_CardName.ToString(), PirateEventCreator.CardAction.RETARGETED.ToString(), enemy.unitType.ToString());

            TargetReticle ret = ShowTargetReticle(userTarget);
            if (ret)
            {
                // Parenting to the enemy makes the reticle move with it, in addition to the
                // tracker coroutine.
                ret.cachedTransform.parent = userTarget.TargetTransform;
            }
        }
        else if (hitBuilding == null && hitSoldier == null)
        {
            NavMeshHit hit;
            // Reached only when the tap hit neither a building nor a soldier; a tap on a rejected
            // one ends in the final else with nothing changed. The point must lie within 0.5 units
            // of walkable NavMesh.
            if (!NavMesh.SamplePosition(groundPoint, out hit, 0.5f, g_NavMeshWalkableAreaMask))
                return;

            ResetOverrideTarget();

            if (userTarget != null && hit.position == userTarget.TargetPosition)
                return;

            if (!userTargetChanged)
                PirateEventCreator.CardRetarget(m_CardName.ToString(), PirateEventCreator.CardAction.RETARGETED.ToString(), "GROUND");

            userTarget = new TargetObjective(hit.position);
            ShowTargetReticle(userTarget);
        }
        else
        {
            return;
        }

        // Object targets get the attack voice line; ground targets get the acknowledgement line.
        if (leaderAI != null && AudioManager.sharedInstance != null)
        {
            if (userTarget != null && userTarget.TargetObjectiveType == TargetObjective.ObjectiveType.Transform)
                leaderAI.PlayAttackOrderSound();
            else
                leaderAI.PlayResponseSound();
        }

        SetHasMoved(true);

        userTargetChanged = false;

        // StartAI is called before the state change, and members already in FindPath are not
        // switched again.
        for (int i = 0; i < m_Members.Count; ++i)
        {
            SquadMemberAI m = m_Members[i];
            if (m == null)
                continue;

            if (!m.cachedGameObject.activeInHierarchy)
                continue;

            m.StartAI();
            SquadMemberAI.States state = m.GetCurrentState();
            if (state != SquadMemberAI.States.FindPath)
            {
                m.ChangeState(SquadMemberAI.States.FindPath);
            }
        }
    }

    /// <summary>
    /// In safe mode only a ground-position target is cleared; an object target is left alone.
    /// </summary>
    public void ResetUserTarget(bool safeReset = false)
    {
        if (safeReset && userTarget != null && userTarget.TargetObjectiveType != TargetObjective.ObjectiveType.Position)
            return;

        userTarget = null;

        StopCoroutine(HideTargetReticleWhenOutOfRange());
        HideTargetReticle();
    }

    /// <summary>
    /// Sets a target that outranks both the user and AI targets. Destroyed buildings, dead soldiers
    /// and retreating squads are refused, and no reticle is shown.
    /// </summary>
    public void SetOverrideTarget(GameObject go)
    {
        if (go == null)
            return;

        Building b = go.GetComponent<Building>();
        if (b)
        {
            if (b.Destroyed)
                return;
        }

        BaseSoldierAI s = go.GetComponent<BaseSoldierAI>();
        if (s)
        {
            if (!s.isAlive)
                return;
        }

        if (IsRetreating)
            return;

        overrideTarget = new TargetObjective(go);

        for (int i = 0; i < m_Members.Count; ++i)
        {
            SquadMemberAI m = m_Members[i];
            if (m == null)
                continue;

            if (!m.cachedGameObject.activeInHierarchy)
                continue;

            m.StartAI();
            if (m.GetCurrentState() != SquadMemberAI.States.FindPath)
            {
                m.ChangeState(SquadMemberAI.States.FindPath);
            }
        }
    }

    /// <summary>
    /// Copies the user target, or the AI target when there is no user target, into the override.
    /// With safe set, an existing override is replaced; without it, an existing override is kept.
    /// </summary>
    public void SetCurrentTargetAsOverride(bool safe = false)
    {
        if (!safe && overrideTarget != null)
            return;
        overrideTarget = userTarget == null ? aiTarget : userTarget;
    }

    public void ResetOverrideTarget()
    {
        overrideTarget = null;
    }

    /// <summary>
    /// Drops each stored target that is no longer valid. For a grouped squad, the aiTarget check
    /// reads the master's target but clears only this squad's own field.
    /// </summary>
    public void ResetInvalidTargets()
    {
        if (overrideTarget != null && !overrideTarget.IsValid)
            ResetOverrideTarget();
        if (userTarget != null && !userTarget.IsValid)
            ResetUserTarget(false);
        if (aiTarget != null && !aiTarget.IsValid)
            aiTarget = null;
    }

    /// <summary>
    /// Returns true only when FindNewPath was called.
    /// </summary>
    public bool RecalculateAiTarget(bool forceRefresh = false)
    {
        if (aiTarget != null && !aiTarget.IsValid)
            aiTarget = null;

        if (m_Members.Count == 0)
            return false;

        if (isRetreating)
            return false;

        // If we have valid targets, we don't need to perform any checks.
        // Look for new AI target only if the current one has been destroyed.
        GameObject prevTargetGo = null;
        if (aiTarget != null)
        {
            // With forceRefresh, the previous object is remembered so an unchanged pick can be
            // detected.
            if (!forceRefresh)
                return false;
            else
                prevTargetGo = aiTarget.TargetGameObject;
        }

        // Get the unit with the highest rank only when the current one is null.
        // e.g. Rescued soldiers can replace the leader when they're healed.
        if (leaderAI == null)
            ReAssignHighestSquadMember();

        // leaderAI can still be null here, for example when no member is active and alive.
        SquadMemberAI temp = leaderAI;
        if (temp == null)
            return false;

        var target = temp.GetPotentialTarget();
        if (!target)
            return false;

        // For a squad in a group with a master, later reads of aiTarget still return the master's
        // target, not this one.
        aiTarget = new TargetObjective(target);

        // Check if we have set user/override targets.
        if ((userTarget != null && userTarget.IsValid) ||
            (overrideTarget != null && overrideTarget.IsValid))
            return false;

        // Both user and override targets are invalid or absent here, so clearing them does not
        // discard a live order.
        ResetOverrideTarget();
        ResetUserTarget();

        // Find new path to the target only if we have a new target.
        if (forceRefresh || prevTargetGo == null || prevTargetGo != aiTarget.TargetGameObject)
        {
            // With forceRefresh this always runs; otherwise it runs only when the picked object
            // differs from the previous one.
            FindNewPath();

            return true;
        }

        return false;
    }

    /// <summary>
    /// The override comes first, then the user target; the AI target is returned even if it is null
    /// or invalid.
    /// </summary>
    public TargetObjective GetTarget()
    {
        if (overrideTarget != null && overrideTarget.IsValid)
            return overrideTarget;

        if (userTarget != null && userTarget.IsValid)
            return userTarget;

        return aiTarget;
    }

    /// <summary>
    /// Finds new path for the squad members.
    /// </summary>
    public void FindNewPath()
    {
        for (var i = 0; i < m_Members.Count; i++)
        {
            var m = m_Members[i];

            if (m == null)
                continue;

            if (!m.cachedGameObject.activeInHierarchy)
                continue;

            // Defensive units are always switched to FindPath. Other members are switched only
            // from states other than Idle, WaitForOrders and FindPath.
            if (m.isDefensiveUnit ||
                (m.GetCurrentState() != SquadMemberAI.States.Idle &&
                m.GetCurrentState() != SquadMemberAI.States.WaitForOrders &&
                m.GetCurrentState() != SquadMemberAI.States.FindPath)
                )
            {
                m.ChangeState(SquadMemberAI.States.FindPath);
            }
        }
    }

    // Calling CreateButton() will do nothing if button already exists in this Squad.
    public void CreateButton()
    {
        if (m_Button)
            return;

        // Buttons exist only for friendly squads in hostile levels outside replays.
        if (isEnemySquad || !GameManager.Instance.CurrentLevel.IsHostile() || ReplayManager.Instance.IsReplaying())
            return;

        UIGrid panel = EnemyStronghold.instance ? EnemyStronghold.instance.squadButtons : null;
        if (panel == null)
        {
            Debug.LogError("No SquadButtons");
            return;
        }

        // The prefab is loaded on every call that gets this far.
        Object button = Resources.Load("GUI/Buttons/SquadButton");
        if (!button)
        {
            Debug.LogError("Failed to load SquadButton resource.");
            return;
        }

        GameObject newAttackGroupButton = GameObject.Instantiate(button) as GameObject;
        m_Button = newAttackGroupButton.GetComponent<SquadButton>();
        m_Button.m_Squad = this;
        Transform newAttackGroupButtonTransform = newAttackGroupButton.transform;

        panel.AddChild(newAttackGroupButtonTransform, false);
        newAttackGroupButtonTransform.localScale = Vector3.one;
        // Asks the grid to lay out its children again now that the button is added.
        panel.repositionNow = true;
    }

    /// <summary>
    /// The button gets the full color, and the merged materials get the same color at alpha 0.9.
    /// </summary>
    public void RefreshColor()
    {
        if (m_Button)
        {
            m_Button.SetSquadColor(SquadColor);
        }

        var c = SquadColor;
        c.a = 0.9f;

        for (var i = 0; i < materials.Count; i++)
        {
            var m = materials[i];
            if (m)
            {
                m.SetColor("_TintColor", c);
            }
        }
    }

    internal void AddSoldierToUI(UnitTypes unitType)
    {
        if (this.m_Button != null)
        {
            this.m_Button.AddSquadMember(unitType);
        }
    }

    /// <summary>
    /// Friendly squads only; enemy squads have no avatars to remove.
    /// </summary>
    internal void RemoveLeaderAvatar(UnitTypes unitType)
    {
        if (this.m_Button != null && !IsEnemy)
        {
            this.m_Button.RemoveSquadMember(unitType);
        }
    }

    /// <summary>
    /// The flag is set before members are told to retreat, so new orders are refused from this
    /// point on.
    /// </summary>
    public void Retreat()
    {
        SetIsRetreating(true);

        foreach (SquadMemberAI m in m_Members)
        {
            m.Retreat();
        }

        // Polls every half second until IsReadyForExtraction can report true.
        StartCoroutine(WaitForReadyForExtraction());
    }

    IEnumerator WaitForReadyForExtraction()
    {
        while (!IsSquadReadyForExtraction())
        {
            yield return Yielders.Get(0.5f);
        }

        SetReadyForExtraction(true);
    }

    /// <summary>
    /// Dead members are skipped, so a squad whose members are all dead, or an empty squad, is ready
    /// at once.
    /// </summary>
    bool IsSquadReadyForExtraction()
    {
        for (var i = 0; i < m_Members.Count; i++)
        {
            var m = m_Members[i];
            if (!m.isAlive)
                continue;

            if (!m.ReadyForExtraction)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Guard for HideTargetReticleWhenOutOfRange; it is true only while one tracker loop runs.
    /// </summary>
    bool isCoroutineRunning;

    /// <summary>
    /// Brightens the tint, plays a short double pulse, then a slow steady pulse until deactivated,
    /// and finally restores the tint.
    /// </summary>
    IEnumerator FlashColorWhileActive()
    {
        if (isFlashing)
            yield break;

        isFlashing = true;

        YieldInstruction wait = Yielders.Get(0.05f);

        Color color = Color.white;
        // Tint is lifted by adding 0.2 white to the squad color while the squad is active.
        for (int i = 0; i < materials.Count; ++i)
        {
            Material m = materials[i];
            if (m)
                m.SetColor("_TintColor", SquadColor + Color.white * 0.2f);
        }

        // t falls from 2π by 0.2π per 0.05-second step, about ten steps or half a second; |sin t|
        // peaks twice along the way, giving two flashes.
        float t = Mathf.PI * 2;

        while (isFlashing && t > 0)
        {
            color = Color.white * Mathf.Abs(Mathf.Sin(t));

            for (int i = 0; i < materials.Count; ++i)
            {
                Material m = materials[i];
                if (m)
                    m.SetColor("_HighLightColor", color);
            }

            t -= 0.1f * Mathf.PI * 2;

            yield return wait;
        }

        while (isFlashing)
        {
            // (sin(4·time) + 1) * 0.25 gives a highlight between 0 and 0.5 that repeats about
            // every 1.57 seconds.
            color = Color.white * ((Mathf.Sin(Time.timeSinceLevelLoad * 4) + 1) * 0.25f);

            for (int i = 0; i < materials.Count; ++i)
            {
                Material m = materials[i];
                if (m)
                    m.SetColor("_HighLightColor", color);
            }

            yield return wait;
        }

        // Highlight goes to black and the tint back to SquadColor once isFlashing is false.
        for (int i = 0; i < materials.Count; ++i)
        {
            Material m = materials[i];
            if (m)
            {
                m.SetColor("_HighLightColor", Color.black);
                m.SetColor("_TintColor", SquadColor);
            }
        }
    }


    /// <summary>
    /// A target the squad can pursue: either a fixed ground position or a live object with its
    /// collider, and possibly a soldier or a building.
    /// </summary>
    [System.Serializable]
    public class TargetObjective
    {
        /// <summary>
        /// None is the default value, so an objective built from a null object stays None.
        /// </summary>
        public enum ObjectiveType { None, Position, Transform };

        public ObjectiveType TargetObjectiveType;

        private Vector3 _targetPosition;
        private GameObject _targetGameObject;
        private Transform _targetTransform;
        private Collider _targetCollider;
        private BaseSoldierAI _targetSoldier;
        private Building _targetBuilding;

        /// <summary>
        /// Create an objective target from the game object.
        /// </summary>
        /// <param name="go">Go.</param>
        public TargetObjective(GameObject go)
        {
            // A null object leaves the type None; such an objective is never valid, and its
            // TargetPosition logs an error and returns zero.
            if (go == null)
                return;

            TargetObjectiveType = ObjectiveType.Transform;

            SetGameObject(go);
            SetTransform(go.transform);

            // Buildings use their AiCollider for distance and approach queries; other objects use
            // their own Collider and are checked for a soldier component.
            SetBuilding(TargetTransform.GetComponent<Building>());
            if (building)
            {
                SetCollider(building.AiCollider);
            }
            else
            {
                SetCollider(TargetTransform.GetComponent<Collider>());
                SetSoldier(TargetTransform.GetComponent<BaseSoldierAI>());
            }
        }

        /// <summary>
        /// Create an objective target from the transform.
        /// </summary>
        /// <param name="t">The target.</param>
        public TargetObjective(Transform t)
        {
            if (t == null)
                return;

            TargetObjectiveType = ObjectiveType.Transform;

            SetTransform(t);
            SetGameObject(t.gameObject);

            SetBuilding(TargetTransform.GetComponent<Building>());
            if (building)
            {
                SetCollider(building.AiCollider);
            }
            else
            {
                SetCollider(TargetTransform.GetComponent<Collider>());
                SetSoldier(TargetTransform.GetComponent<BaseSoldierAI>());
            }
        }

        /// <summary>
        /// Create an objective target from the position.
        /// </summary>
        /// <param name="v">Target position.</param>
        public TargetObjective(Vector3 v)
        {
            // Position objectives have no object parts, so the collider-based queries fall back to
            // the plain position.
            TargetObjectiveType = ObjectiveType.Position;

            SetTransform(null);
            SetGameObject(null);
            SetCollider(null);
            SetBuilding(null);
            SetSoldier(null);
            SetTargetPosition(v);
        }

        /// <summary>
        /// Unused by the shown code; it only sets the None type.
        /// </summary>
        private TargetObjective()
        {
            TargetObjectiveType = ObjectiveType.None;
        }

        public GameObject TargetGameObject
        {
            get { return _targetGameObject; }
        }

        private void SetGameObject(GameObject value)
        {
            _targetGameObject = value;
        }

        public Transform TargetTransform
        {
            get { return _targetTransform; }
        }

        private void SetTransform(Transform value)
        {
            _targetTransform = value;
        }

        public Collider TargetCollider
        {
            get { return _targetCollider; }
        }

        private void SetCollider(Collider value)
        {
            _targetCollider = value;
        }

        public BaseSoldierAI soldier
        {
            get { return _targetSoldier; }
        }

        private void SetSoldier(BaseSoldierAI value)
        {
            _targetSoldier = value;
        }

        public Building building
        {
            get { return _targetBuilding; }
        }

        private void SetBuilding(Building value)
        {
            _targetBuilding = value;
        }

        /// <summary>
        /// Object objectives report the transform's live position, so a moving soldier is followed
        /// without rebuilding the objective.
        /// </summary>
        public Vector3 TargetPosition
        {
            get
            {
                if (TargetObjectiveType == ObjectiveType.None)
                {
                    Debug.LogError("Target none");
                    return Vector3.zero;
                }

                if (TargetObjectiveType == ObjectiveType.Position)
                    return _targetPosition;

                if (TargetTransform)
                    return TargetTransform.position;

                Debug.LogError("Target had no transform");
                return Vector3.zero;
            }
        }

        private void SetTargetPosition(Vector3 value)
        {
            _targetPosition = value;
        }

        /// <summary>
        /// A ground position is always valid. An object objective needs its object to exist and a
        /// live soldier or an undestroyed building.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (TargetObjectiveType == ObjectiveType.None)
                    return false;

                if (TargetObjectiveType == ObjectiveType.Position)
                    return true;

                // Unity's equality treats a destroyed object as null, so a destroyed target fails
                // here.
                if (TargetGameObject == null)
                    return false;

                if (soldier != null)
                    return soldier.isAlive;
                // An object that is neither a soldier nor a building is never valid.
                return building != null && !building.Destroyed;
            }
        }

        /// <summary>
        /// Nearest point on the collider's bounds to fromPos, or the target position when there is
        /// no collider.
        /// </summary>
        public Vector3 GetClosestTargetPositionOnBounds(Vector3 fromPos)
        {
            if (TargetCollider != null)
                return TargetCollider.ClosestPointOnBounds(fromPos);

            return TargetPosition;
        }

        /// <summary>
        /// Gets the closest position to the object on NavMesh.
        /// </summary>
        /// <returns><c>true</c>, if closest position to the object on NavMesh was gotten, <c>false</c> otherwise.</returns>
        /// <param name="maxDistance">Maximum distance to check.</param>
        public bool GetClosestPositionOnNavMesh(Vector3 fromPos, ref Vector3 targetPosition, float maxDistance = 0.25f, float distanceOffset = 0, bool checkAllSides = true)
        {
            // Enters this branch only when a collider is set, since every path below reads
            // TargetCollider; a building whose AiCollider is null uses the plain position search.
            if (TargetCollider != null)
            {
                // First try: the bounds point nearest fromPos, pulled back toward fromPos by
                // distanceOffset, then dropped to the ground and snapped to NavMesh.
                Vector3 point = TargetCollider.ClosestPointOnBounds(fromPos);
                if (distanceOffset > 0)
                {
                    // Substract distanceOffset
                    Vector3 dir = (point - fromPos).NormalizeXZ();
                    point -= dir * distanceOffset;
                }
                ToolKit.DropToGround(ref point);

                NavMeshHit hit;
                if (NavMesh.SamplePosition(point, out hit, maxDistance, g_NavMeshWalkableAreaMask))
                {
                    targetPosition = hit.position;
                    return true;
                }

                // The first four entries are the axis directions and the last four the normalized
                // diagonals.
                const int NAV_MESH_DIRECTIONS_COUNT = 4;
                Vector3[] directions = new Vector3[]{
                    new Vector3(0, 0, -1),	// North
                    new Vector3(-1, 0, 0),	// West
                    new Vector3(0, 0, 1),	// South
                    new Vector3(1, 0, 0),		// East
                    new Vector3(-1, 0, -1).normalized,	// NorthWest
                    new Vector3(1, 0, -1).normalized,	// NorthEast
                    new Vector3(1, 0, 1).normalized,	// SouthEast
                    new Vector3(-1, 0, 1).normalized	// SouthWest
                };

                bool foundPosition = false;
                float minDistance = float.MaxValue;

                // checkAllSides selects all eight directions; otherwise only the four axis
                // directions are probed.
                for (int i = 0, iLen = (checkAllSides) ? NAV_MESH_DIRECTIONS_COUNT * 2 : NAV_MESH_DIRECTIONS_COUNT; i < iLen; i++)
                {
                    Vector3 dir = directions[i];
                    // Each probe takes the bounds point nearest a spot five units from the
                    // target's centre in that direction.
                    point = TargetCollider.ClosestPointOnBounds(TargetTransform.position + dir * 5);
                    if (distanceOffset > 0)
                    {
                        Vector3 dir2 = (point - fromPos).NormalizeXZ();
                        point -= dir2 * distanceOffset;
                    }

                    ToolKit.DropToGround(ref point);
                    if (NavMesh.SamplePosition(point, out hit, maxDistance, g_NavMeshWalkableAreaMask))
                    {
                        // Among the hits, the one with the smallest value NormalizeXZ writes into
                        // sqrDist wins, so the side facing fromPos is chosen.
                        float sqrDist = 0;
                        (hit.position - fromPos).NormalizeXZ(ref sqrDist);

                        if (sqrDist < minDistance)
                        {
                            targetPosition = hit.position;
                            minDistance = sqrDist;
                            foundPosition = true;
                        }
                    }
                }

                if (foundPosition)
                {
                    return true;
                }

                // Do monotone findings
                Bounds b = TargetCollider.bounds;
                // Last resort is a wide search around the target. Bounds of 4 by 6 with no offset
                // give a radius of 6 + 0.2 = 6.2.
                float maxExt = Mathf.Max(b.size.x, b.size.z);
                maxExt += Mathf.Max(0.2f, distanceOffset);

                if (NavMesh.SamplePosition(TargetPosition, out hit, maxExt, g_NavMeshWalkableAreaMask))
                {
                    targetPosition = hit.position;
                    return true;
                }

            }
            else
            {
                NavMeshHit hit;
                // Without a collider, only the target position itself is snapped to NavMesh.
                if (NavMesh.SamplePosition(TargetPosition, out hit, maxDistance, g_NavMeshWalkableAreaMask))
                {
                    targetPosition = hit.position;
                    return true;
                }
            }

            // targetPosition is written only on success; on false it keeps the caller's value.
            return false;
        }

        /// <summary>
        /// Squared distance from fromPos to the target, measured to the collider's bounds when
        /// there is one.
        /// </summary>
        public float GetSqrDistanceToTarget(Vector3 fromPos)
        {
            if (TargetCollider != null)
            {
                Vector3 goPos = TargetTransform.position;
                // fromPos is lifted or lowered to the target's height, so a difference in height
                // alone does not add distance.
                fromPos.y = goPos.y;
                Bounds b = TargetCollider.bounds;
                // A point inside the bounds counts as zero distance.
                if (b.Contains(fromPos))
                    return 0;

                return TargetCollider.bounds.SqrDistance(fromPos);
            }
            else
            {
                // Without a collider, the target position is passed to ToolKit.SqrDistance2D.
                return ToolKit.SqrDistance2D(TargetPosition, fromPos);
            }
        }
    }
}
