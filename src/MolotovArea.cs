/*
 * Applies lingering fire damage within a circle on the ground plane for a fixed lifetime. Init
 * sets the area's parameters and InitEffects sets its particle prefab and sound, and both run
 * before Execute. Execute captures the target lists, spawns the particle and sound, starts the
 * damage loop and schedules its own destruction after the lifetime. Every 0.25 seconds the loop
 * hits the soldiers and buildings whose 2D distance from the center is within the radius.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MolotovArea : MonoBehaviour
{
    private GameObject instigator;
    private Vector3 center = Vector3.zero;
    private List<BaseSoldierAI> soldiers;
    private List<Building> bulidings;
    private GameObject areaParticle;
    private string areaAudio = string.Empty;

    private float radius = 4f;
    private float lifetime = 3f;
    private float damagePerSecond = 1f;

    private bool affectSoldier = true;
    private bool affectBuilding = true;

    public void InitEffects(GameObject ps, string fileAudio = "SFX/sapper_molotov_smash_0")
    {
        areaParticle = ps;
        areaAudio = fileAudio;
    }

    public void Init(GameObject instigator, Vector3 center, float radius, float lifetime, float damagePerSecond
        , bool affectSoldier = true, bool affectBuilding = true)
    {
        this.instigator = instigator;
        this.center = center;
        this.radius = radius;
        this.lifetime = lifetime;
        this.damagePerSecond = damagePerSecond;
        this.affectSoldier = affectSoldier;
        this.affectBuilding = affectBuilding;
    }

    public void Execute()
    {
        // With affectSoldier on, enemy soldiers are the targets.
        if (affectSoldier) soldiers = BaseSoldierAI.EnemyInstances;
        else soldiers = BaseSoldierAI.PlayerInstances;
        bulidings = Building.AllInstances;

        if (areaParticle)
        {
            GameObject ps = Instantiate(areaParticle, center, Quaternion.identity) as GameObject;
            if (ps)
                Destroy(ps, lifetime);
            else
                Debug.LogError("Unable to spawn area particles");
        }

        AudioManager.sharedInstance.PlaySound(areaAudio, true);

        StartCoroutine(Timer());
        Destroy(gameObject, lifetime);
    }

    IEnumerator Timer()
    {
        float duration = Time.time + lifetime;
        // Squared distances are compared against the squared radius, so a radius of 4 is checked
        // as 16.
        float sqrRadius = radius * radius;

        float delay = 0.25f;

        while(Time.time < duration)
        {
            if (affectSoldier)
            {
                // The loop runs backwards and skips null entries, so removing an entry during the
                // pass does not shift the ones still to visit.
                for (int i = soldiers.Count - 1; i >= 0; --i)
                {
                    if (soldiers[i] == null) continue;
                    if (ToolKit.SqrDistance2D(center, soldiers[i].cachedTransform.position) <= sqrRadius)
                    {
                        // Per-tick damage is damagePerSecond times 0.25, truncated to int. A rate
                        // of 10 gives 2, and any rate below 4 gives 0.
                        soldiers[i].Takehit((int)(damagePerSecond * delay), eWeaponTypes.NONE, instigator);
                    }
                }
            }
            if (affectBuilding)
            {
                for (int i = bulidings.Count - 1; i >= 0; --i)
                {
                    if (bulidings[i] == null) continue;
                    if (ToolKit.SqrDistance2D(center, bulidings[i].cachedTransform.position) <= sqrRadius)
                    {
                        // Buildings take double damage, so 10 per second gives 5 per tick.
                        bulidings[i].Takehit((int)(2 * damagePerSecond * delay), instigator, eWeaponTypes.NONE, false);
                    }
                }
            }
            yield return new WaitForSeconds(delay);
        }
    }
}
