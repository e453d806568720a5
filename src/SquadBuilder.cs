/*
 * Keeps a pool of inactive unit objects per card and a plan of which of them the next tap deploys.
 * InitUnits creates units far away, loads their stats and weapon, deactivates them and stores them
 * in m_unitsInStorage with their card and unit type; AddMembers copies one card's entries into
 * m_SquadPlan and m_SquadPlanDict. When a touch is released outside the GUI while the plan is
 * non-empty, OnTouchReleased passes this builder to the Spawner on the TouchManager's object. A
 * static list of live builders, filled in Awake and emptied in OnDestroy, lets static helpers
 * total planned units and reset every builder.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class SquadBuilder : MonoBehaviour
{
    public Squad m_Squad;
    public eCardName squadCardName;
    /// <summary>
    /// Holds the unit type of each planned member in insertion order, so a type appears once per
    /// pooled object of that type.
    /// </summary>
    public List<UnitTypes> m_SquadPlan = new List<UnitTypes>();
    /// <summary>
    /// The same plan keyed by the pooled object; plan sizes and the spawn check read this
    /// dictionary, not m_SquadPlan.
    /// </summary>
    public Dictionary<GameObject, UnitTypes> m_SquadPlanDict = new Dictionary<UnityEngine.GameObject, UnitTypes>();
    /// <summary>
    /// Pooled, deactivated units made by _spawnUnitsInStorage, each mapped to its card and unit
    /// type; they are destroyed together with this builder.
    /// </summary>
    public Dictionary<GameObject, KeyValuePair<eCardName, UnitTypes>> m_unitsInStorage = new Dictionary<GameObject, KeyValuePair<eCardName, UnitTypes>>();
    /// <summary>
    /// Static, so Reset on any builder notifies every subscriber, including buttons attached to
    /// other builders.
    /// </summary>
    public static Action onReset;

#region instance

    /// <summary>
    /// SquadBuilderButton.OnPush subscribes here to learn which squad its plan produced.
    /// </summary>
    public Action<Squad> onSquadSpawned;

    protected static List<SquadBuilder> allInstances;

    public static List<SquadBuilder> AllInstances
    {
        get
        {
            if (null == allInstances) {
                allInstances = new List<SquadBuilder>();
            }
            return allInstances;
        }
    }

    /// <summary>
    /// Sums GetUnitAmountInPlan over live builders, skipping destroyed ones (Unity's bool test
    /// fails on them) and any non-positive result such as the -2 for a missing dictionary. Example:
    /// plans of 3, 0 and 2 give 5.
    /// </summary>
    public static int UnitCountInPlans()
    {
        var squadBuilder = default(SquadBuilder);
        var plansCount = 0;
        if (null != allInstances) {
            foreach (var instance in allInstances) {
                squadBuilder = instance;
                if (!squadBuilder) {
                    continue;
                }
                if (0 < squadBuilder.GetUnitAmountInPlan()) {
                    plansCount += squadBuilder.GetUnitAmountInPlan();
                }
            }
        }
        return plansCount;
    }

    /// <summary>
    /// A builder is asked for its per-type count only when its plan has at least one entry, so the
    /// -2 sentinel is never added.
    /// </summary>
    public static int CertainUnitCountInPlans(UnitTypes unitType)
    {
        var squadBuilder = default(SquadBuilder);
        var unitCount = 0;
        if (null != allInstances) {
            foreach (var instance in allInstances) {
                squadBuilder = instance;
                if (!squadBuilder) {
                    continue;
                }
                if (0 < squadBuilder.GetUnitAmountInPlan()) {
                    unitCount += squadBuilder.GetCertainUnitAmountInPlan(unitType);
                }
            }
        }
        return unitCount;
    }

    /// <summary>
    /// Registers a builder at most once; a repeated add is ignored.
    /// </summary>
    protected static void AddInstance(SquadBuilder instance)
    {
        if (null == allInstances) {
            allInstances = new List<SquadBuilder>();
        }
        if (allInstances.Contains(instance)) {
            return; // silently ignore
        }
        allInstances.Add(instance);
    }

    protected static void RemoveInstance(SquadBuilder instance)
    {
        if (null == allInstances) {
            allInstances = new List<SquadBuilder>();
        }
        if (!allInstances.Contains(instance)) {
            return; // silently ignore
        }
        allInstances.Remove(instance);
    }

    /// <summary>
    /// Awake and OnDestroy keep the static list in step with live builders, so the totals and
    /// ResetAll see only those.
    /// </summary>
    void Awake()
    {
        AllInstances.Add(this);
    }

    void OnDestroy()
    {
        AllInstances.Remove(this);

        // Pooled units are separate scene objects, so they must be destroyed explicitly along with
        // the builder that made them.
        if (null != m_unitsInStorage && 0 < m_unitsInStorage.Count) {
            foreach (var item in m_unitsInStorage) {
                var unit = item.Key;
                Destroy(unit);
            }
        }
        m_unitsInStorage.Clear();
    }

#endregion // instance

    #region BuildMgmt
    public bool canSpawn = true;
    /// <summary>
    /// Shared by all builders: records the frame on which a leader-skill release was consumed, so
    /// every other builder handling that same release also ignores it.
    /// </summary>
    private static int leaderSkillReleaseFrame = -1;
    
    void OnEnable()
    {
        TouchManager.onRelease += OnTouchReleased;
    }
    
    void OnDisable()
    {
        TouchManager.onRelease -= OnTouchReleased;
    }
    
    /// <summary>
    /// Appends each live pooled object of the given card to both plan collections without clearing
    /// them first; Dictionary.Add throws on a repeated key, so the plan must be empty of that card
    /// beforehand (OnPush resets first). squadCardName is set only when the plan ends up non-empty.
    /// </summary>
    public void AddMembers(eCardName name)
    {
        var prefabStorage = default(KeyValuePair<GameObject, KeyValuePair<eCardName, UnitTypes>>);
        SquadManager.Instance.ClearSelection();
        foreach (var prefabMemberCardInfo in m_unitsInStorage) {
            prefabStorage = prefabMemberCardInfo;
            if (!prefabStorage.Key) {
                continue;
            }
            var info = prefabStorage.Value;
            if (info.Key != name) {
                continue;
            }
            m_SquadPlan.Add(prefabStorage.Value.Value);
            m_SquadPlanDict.Add(prefabStorage.Key, prefabStorage.Value.Value);
        }
        if (0 < m_SquadPlan.Count) {
            this.squadCardName = name;
        }
    }

    public void InitUnits(List<UnitTypes> types, eCardName name)
    {
        if (null == types) {
            return;
        }
        _spawnUnitsInStorage(types, name);
    }

    /// <summary>
    /// Clears the plan and its card name but keeps the pooled units for later plans.
    /// </summary>
    public void RemoveMembers()
    {
        m_SquadPlan.Clear();
        m_SquadPlanDict.Clear();
        squadCardName = eCardName.NONE;
    }

    public bool CanAdd(UnitTypes unitType)
    {
        return true;
    }

    /// <summary>
    /// Level and copy count come from the card data at the player's card level, or 1 and 1 when no
    /// card data exists. Example: types [A, B] with amounts 2 and 3 store five objects. Each object
    /// is placed far away and deactivated so it stays out of view until spawned; a type with no
    /// prefab adds nothing.
    /// </summary>
    private void _spawnUnitsInStorage(List<UnitTypes> types, eCardName name)
    {
        var i = default(int);
        var cardData = CardManager.GetCardDataWithName(name);
        for (i = 0; i < types.Count; ++i) {
            var poolObject = default(GameObject);
            var unitLevel = null == cardData ? 1 : cardData.GetUnitLevel(types[i], CardManager.GetPlayerCardLevel(name));
            var amount = null == cardData ? 1 : cardData.GetUnitAmount(types[i], CardManager.GetPlayerCardLevel(name));
            for (var m = 0; m < amount; m++) {
                var level = default(int);
                var weaponLevel = level = unitLevel;
                var prefab = UnitManager.Instance.GetPrefabForUnitType(types[i], level);
                if (prefab) {
                    poolObject = Instantiate(prefab, new Vector3(10000, -10000, 10000), Quaternion.identity) as GameObject;
                    var script = poolObject.GetComponent<BaseSoldierAI>();
                    if (null != script) {
                        script.LoadStats(types[i], true, unitLevel);
                    }
                    UnitManager.Instance.AttachWeaponPrefabForUnitType(types[i], poolObject, weaponLevel);
                    m_unitsInStorage.Add(poolObject, new KeyValuePair<eCardName, UnitTypes>(name, types[i]));
                    poolObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Clears only the plan, then raises the static onReset, so every subscribed button resets, not
    /// only those on this builder; fromNewBattle is not read here.
    /// </summary>
    public void Reset(bool fromNewBattle)
    {
        m_SquadPlan.Clear();
        m_SquadPlanDict.Clear();
        if (null != onReset) {
            onReset();
        }
    }

    /// <summary>
    /// Each builder's Reset raises onReset again, so with three builders every subscriber runs
    /// three times.
    /// </summary>
    public static void ResetAll(bool fromNewBattle)
    {
        if (0 == AllInstances.Count) {
            return;
        }
        for (var i = 0; i < AllInstances.Count; ++i) {
            AllInstances[i].Reset(fromNewBattle);
        }
    }

    #endregion

    /// <summary>
    /// -2 marks a missing plan dictionary; callers treat anything below 1 as an empty plan.
    /// </summary>
    public int GetUnitAmountInPlan()
    {
        if (null != m_SquadPlanDict) {
            return m_SquadPlanDict.Count;
        } else {
            return -2;
        }
    }

    public int GetCertainUnitAmountInPlan(UnitTypes type)
    {
        var amount = -2;
        if (null != m_SquadPlanDict) {
            amount = 0;
            foreach (var kvp in m_SquadPlanDict) {
                if (kvp.Value == type) {
                    ++amount;
                }
            }
        }
        return amount;
    }

    /// <summary>
    /// The leader-skill check must come first so the release that ended a skill never spawns, and
    /// the shared frame number keeps the skip for all builders on that frame. A spawn needs a
    /// non-empty plan, canSpawn and a Spawner on the TouchManager's object; a non-null released
    /// object then becomes the new squad's target.
    /// </summary>
    void OnTouchReleased(GameObject obj)
    {
        if (SquadManager.Instance.m_LeaderUseSkill) {
            SquadManager.Instance.m_LeaderUseSkill = false;
            leaderSkillReleaseFrame = Time.frameCount;
            return;
        }
        if (leaderSkillReleaseFrame == Time.frameCount) {
            return;
        }
        if (TouchManager.Instance.TouchOnGUI) {
            return;
        }
        if (null != m_SquadPlanDict && 0 < m_SquadPlanDict.Count && canSpawn && null != TouchManager.Instance && null != TouchManager.Instance.gameObject) {
            var spawner = TouchManager.Instance.gameObject.GetComponent<Spawner>();
            if (null != spawner) {
                var squad = spawner.SpawnCrewToTarget(this, obj);
                if (null != squad) {
                    if (null != obj) {
                        squad.SetUserTarget(obj);
                    }
                }
            }
        }
    }
}
