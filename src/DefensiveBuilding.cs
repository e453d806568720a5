/*
 * Base class for defensive buildings that stay hidden and fire when player units come near. Start
 * preloads the broken-version asset, decides visibility for the current level type and subscribes
 * to the visit-to-attack event. Once an attack starts, a coroutine polls for the closest player
 * unit within trigger range. Trigger records a replay event, reveals the building, and then either
 * hands off to child EventSystem components or calls Activated directly. Activated spawns the
 * broken version and removes the building. Range, trigger range and damage all come from
 * BuildingManager level data for this type and level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DefensiveBuilding : Building
{
    public bool VisibleWhenAttacking;
    /// <summary>
    /// When set, the building is visible only in the level types listed here. When null, isVisible
    /// keeps its default of true.
    /// </summary>
    public List<LevelType> VisibleInLevelTypes;
    /// <summary>
    /// NonSerialized keeps Unity from serializing the flag, so each instance starts with it false
    /// and the TriggerLoop guard works per object.
    /// </summary>
    [NonSerialized]
    protected bool triggerLoopRunning = false;
    private bool isVisible = true;

    /// <summary>
    /// Resource path of the object that Activated spawns; when it is empty, Start skips the
    /// preload.
    /// </summary>
    public string BrokenVersion = string.Empty;

	public DefensiveBuilding() : base()
    {
    }


    public override void Start()
    {
        base.Start();
        if (!string.IsNullOrEmpty(BrokenVersion))
            ResourceManager.Preload(BrokenVersion);

        checkIfDefensiveShouldBeVisible();
        // Removed again in OnDestroy; otherwise the static event would keep calling a destroyed
        // building.
        GameManager.onChangedFromVisitToAttack += AttackStarted;

        // In these two level types the trigger loop starts right away instead of waiting for the
        // visit-to-attack event.
        if (GameManager.Instance && GameManager.Instance.CurrentLevel != null && (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD || GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP))
        {
            AttackStarted();
        }
    }

    protected override void AttackStarted()
    {
        base.AttackStarted();
        StartCoroutine(TriggerLoop());
    }

    protected override void Awake()
    {
        // Set before base.Awake runs, so random animations are already off for enemy buildings
        // when the base initialises.
        if (enemyBuilding)
            bPlayRandomAnimations = false;
        base.Awake();
    }

    public override void SetMerged(MeshMerger merger = null)
    {
        base.SetMerged(merger);
        // After merging, enemy or invisible defences are put back into the hidden state and their
        // idle animations stay off.
        if (enemyBuilding || !isVisible)
        {
            DisableDefensiveBuilding();
            bPlayRandomAnimations = false;
        }
    }

    public override void OnDestroy()
    {
        GameManager.onChangedFromVisitToAttack -= AttackStarted;
        base.OnDestroy();
    }

    /// <summary>
    /// Every 0.2 s it asks for the closest player unit, passing the squared trigger range (a range
    /// of 3 passes 9). It triggers on the first unit found and then exits. The loop also ends when
    /// SquadManager goes away. With no level data the range is 0, so it keeps polling. The running
    /// flag stops a second AttackStarted from starting a parallel loop.
    /// </summary>
    protected virtual IEnumerator TriggerLoop()
    {
        if (triggerLoopRunning)
            yield break;
        triggerLoopRunning = true;

        while (SquadManager.Instance)
        {
            float range = GetTriggerRange();
            SquadMemberAI closest = SquadManager.Instance.GetClosestPlayerUnitFromPosition(position, range * range) as SquadMemberAI;
            if (closest != null)
            {
                Trigger(closest);
                break;
            }

            yield return Yielders.Get(0.2f);
        }

        triggerLoopRunning = false;
    }

    public virtual void Trigger(SquadMemberAI unitTriggering)
    {
        // Once the retreat order is given, traps can no longer be set off this way.
        if (!CanTrigger())
            return;

        // obj is null when the trap is set off by a hit, because Takehit calls Trigger(null).
        GameObject obj = (unitTriggering != null) ? unitTriggering.cachedGameObject : null;
        if (ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new DefensiveTriggerEvent(gameObject, obj));
        }

        EnableDefensiveBuilding();

        bool hadTriggerComponent = false;
        // When child EventSystem components exist, each is triggered with the unit's GameObject
        // and Activated is not called here. EventTrigger is the public entry that runs Activated
        // after passing the same CanTrigger check.
        EventSystem[] triggerComponents = GetComponentsInChildren<EventSystem>();
        foreach (EventSystem triggerComponent in triggerComponents)
        {
            triggerComponent.Trigger(obj);
            hadTriggerComponent = true;
        }

		if(!hadTriggerComponent)
		{
			//fallback
			Activated(unitTriggering);
		}
    }

    private bool CanTrigger()
    {
        // Reads SquadManager.Instance without a null check, so a SquadManager is assumed to exist
        // whenever a trigger happens.
        return !SquadManager.Instance.RetreatOrderGiven;
    }

    public void EventTrigger(SquadMemberAI unitTriggering)
    {
        if (!CanTrigger())
            return;

        Activated(unitTriggering);
    }

    protected virtual void Activated(SquadMemberAI unitTriggering)
    {
		//Load the broken version
        UnityEngine.GameObject brokenVersionGo = null;
        // If the load returns an object, it is instantiated at unit scale, with identity local
        // rotation, at the building's position. The building is removed whether or not anything
        // was spawned.
        UnityEngine.Object loadedObject = ResourceManager.Load(BrokenVersion);
        if (loadedObject != null)
        {
            brokenVersionGo = Instantiate(loadedObject) as UnityEngine.GameObject;
            brokenVersionGo.transform.localScale = Vector3.one;
            brokenVersionGo.transform.localRotation = Quaternion.identity;
            brokenVersionGo.transform.position = cachedTransform.position;
        }
        RemoveBuilding();
    }

	public override float GetRange()
	{
		// Returns 0 when there is no BuildingManager or no level data for this type and level;
		// GetTriggerRange and GetDamage follow the same rule.
		BuildingLevel levelData = BuildingManager.Instance ? BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, Level) : null;
        return levelData == null ? 0.0f : levelData.range;
	}

    public float GetTriggerRange()
    {
        BuildingLevel levelData = BuildingManager.Instance ? BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, Level) : null;
        return levelData == null ? 0.0f : levelData.triggerRange;
    }

	protected int GetDamage()
	{
		BuildingLevel levelData = BuildingManager.Instance ? BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, Level) : null;
		return levelData == null ? 0 : levelData.damage;
	}

    /// <summary>
    /// In the base class a hit activates the building directly, bypassing CanTrigger, replay
    /// recording and child EventSystems; the trap subclasses override this to go through Trigger
    /// instead.
    /// </summary>
    public override void Takehit(int dmg, GameObject attacker, eWeaponTypes weapon, bool isUsingSpecialPower = false)
    {
        Activated(null);
    }

    public override bool Attackable(bool canAlwaysAttack = false)
    {
        return false;
    }

    /// <summary>
    /// Does nothing without a current level. Visibility changes only when VisibleInLevelTypes is
    /// set, and enemy buildings are hidden regardless of visibility.
    /// </summary>
    void checkIfDefensiveShouldBeVisible()
    {
        if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null)
            return;

        if (VisibleInLevelTypes != null)
        {
            isVisible = VisibleInLevelTypes.Contains(GameManager.Instance.CurrentLevel.LevelType);
        }
        if (enemyBuilding || !isVisible)
        {
            DisableDefensiveBuilding();
            bPlayRandomAnimations = false;
        }
    }

    protected override void SwitchModel(int level)
    {
        base.SwitchModel(level);
        checkIfDefensiveShouldBeVisible();
    }

    /// <summary>
    /// Enables every MeshRenderer, reactivates child objects whose material is named "LightSetup1",
    /// and moves RootScript children back to local origin. It returns false when there are no
    /// RootScript components, though by then the renderers have already been shown.
    /// </summary>
    internal virtual bool EnableDefensiveBuilding()
    {

        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].sharedMaterial == null)
                continue;
            if (renderers[i].sharedMaterial.name == "LightSetup1")
            {
                renderers[i].gameObject.SetActive(true);
            }
        }
        MeshRenderer[] mrends = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < mrends.Length; i++)
        {
            mrends[i].enabled = true;
        }

		RootScript[] roots = GetComponentsInChildren<RootScript>();
		if(ArrayUtility.IsNullOrEmpty(roots))
		{
			return false;
		}
        for(int i=0;i<roots.Length;i++)
        {
            RootScript root = roots[i];
            if(root)
                root.transform.localPosition = Vector3.zero;
        }

        return true;

    }

    /// <summary>
    /// If VisibleWhenAttacking is set, the building stays shown and only random animations are
    /// stopped. Otherwise it hides renderers and the "LightSetup1" objects, puts each parent
    /// Animation on "Static" and then stops it, and parks each RootScript child at -10000 on every
    /// axis. EnableDefensiveBuilding later moves those children back to zero.
    /// </summary>
    internal override bool DisableDefensiveBuilding()
    {
        if (VisibleWhenAttacking)
        {
            bPlayRandomAnimations = false;
            return false;
        }
        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        for (int i = 0; i < renderers.Length; i++)
        {
            if (!renderers[i])
                continue;
            if (!renderers[i].sharedMaterial)
                continue;
            if (renderers[i].sharedMaterial.name == "LightSetup1")
            {
                renderers[i].gameObject.SetActive(false);
            }
        }
        MeshRenderer[] mrends = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < mrends.Length; i++)
        {
            if (!mrends[i])
                continue;
            mrends[i].enabled = false;
        }

        RootScript[] roots = GetComponentsInChildren<RootScript>();
        if (roots == null || roots.Length == 0)
        {
            return false;
        }
        for (int i = 0; i < roots.Length; i++)
        {
            RootScript root = roots[i];
			if(!root)
                continue;
            Animation anim = root.transform.parent ? root.transform.parent.GetComponent<Animation>() : null;
            if (anim)
            {
                anim.Play("Static");
                anim.Stop();
            }
            if (root)
                root.transform.localPosition = Vector3.one * -10000f;
        }
        return true;

    }
}
