/*
 * Runs on a child of a defensive building and controls that child's trigger colliders. The
 * triggers start enabled only outside the player and friend strongholds, and they are switched on
 * when the visit-to-attack event fires. Each trigger SphereCollider gets its radius from the
 * parent building's trigger range once that range is non-zero.
 */
using System.Collections;
using UnityEngine;

public class DefensiveBuildingCollider : MonoBehaviour
{
    void Start()
    {
        bool canPlayerInteractWithDefensive = false;
        if (GameManager.Instance)
        {
            if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD)
            {
                canPlayerInteractWithDefensive = true;
            }
        }
        enableDefensiveTriggerCollider(canPlayerInteractWithDefensive);
        GameManager.onChangedFromVisitToAttack += AttackStarted;
    }

    void OnDestroy()
    {
        GameManager.onChangedFromVisitToAttack -= AttackStarted;
    }

    void AttackStarted()
    {
        enableDefensiveTriggerCollider(true);
    }

    void enableDefensiveTriggerCollider(bool status)
    {
        SphereCollider trigger = null;
        DefensiveBuilding defensiveBuilding = transform.parent ? transform.parent.GetComponent<DefensiveBuilding>() : null;
        // Only trigger colliders are toggled; solid colliders keep their state. A radius coroutine
        // is started for each trigger sphere on every call, so the attack event starts another
        // one.
        foreach (Collider collider in GetComponents<Collider>())
        {
            if (collider == null)
                continue;
            trigger = collider as SphereCollider;
            if (trigger && defensiveBuilding && trigger.isTrigger)
                StartCoroutine(SetTriggerRadiusFromBuildingValue(trigger, defensiveBuilding));

			if(collider.isTrigger)
            	collider.enabled = status;
        }
    }

    IEnumerator SetTriggerRadiusFromBuildingValue(SphereCollider trigger, DefensiveBuilding building)
    {
        bool done = false;
        WaitForSeconds delay = Yielders.Get(0.1f);
        float triggerRange = 0f;

        // Retries every 0.1 s because the trigger range reads 0 until BuildingManager has level
        // data for the building. Once it is non-zero the radius is set, and the loop ends after
        // one more wait.
        while (!done) {
            triggerRange = building.GetTriggerRange();
            if (!Mathf.Approximately(triggerRange, 0f))
            {
                trigger.radius = triggerRange;
                done = true;
            }
            yield return delay;
        }
    }
}
