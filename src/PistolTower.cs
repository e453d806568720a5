/*
 * Fires a tower's pistol at its current target. Each Attack plays a shot sound, spawns a
 * muzzle-flash particle and a bullet, then gives the bullet its target, instigator, side and
 * damage. Both prefabs are loaded on first need into static fields that every pistol tower shares.
 * Start asks ResourceManager to preload the same two paths that Attack later loads. Both spawned
 * objects are destroyed after five seconds whatever they are doing.
 */
using UnityEngine;

public class PistolTower : BaseTower
{
    /// <summary>
    /// Cached prefab references, static so one load serves every pistol tower; while either is
    /// still null, the load is retried on each shot.
    /// </summary>
    private static Object pistolFireRef;
    private static Object pistolBulletRef;

    public override void Start()
    {
        base.Start();

        ResourceManager.Preload("Particles/Pistol_Fire");
        ResourceManager.Preload("Projectiles/PistolBullet");
    }

    protected override void Attack()
    {
        // To not attack null targets
        if (!Target)
        {
            return;
        }

        //if we are getting ready to retreat cancel shooting
        if (SquadManager.Instance.RetreatOrderGiven)
        {
            return;
        }

        PlaySound("SFX/pistol_tower_shot_");

#pragma warning disable 0219
        GameObject clone;
#pragma warning restore 0219

        // Particle system
        if (!pistolFireRef)
        {
            pistolFireRef = ResourceManager.Load("Particles/Pistol_Fire");
        }

        if (pistolFireRef)
        {
            // The flash comes from ShootBase when set, otherwise from GunBone, and no flash is
            // spawned when both are null. The bone is turned toward the target only when it
            // exists, so cachedTransform is never rotated here.
            Transform createPFrom = GunBone;
            Transform actualShootBase = ShootBase != null ? ShootBase : GunBone;

            if (createPFrom == null)
            {
                createPFrom = cachedTransform;
            }

            if (GunBone != null)
            {
                createPFrom.LookAt(Target.transform.position);
            }

            if (actualShootBase != null)
            {
                actualShootBase.LookAt(Target.transform.position);
                clone = Instantiate(pistolFireRef, actualShootBase.position, actualShootBase.rotation) as GameObject;
                if (clone)
                {
                    Destroy(clone, 5.0f);	// autodestroy prefab attack
                }
            }
        }

        // Bullet
        if (!pistolBulletRef)
        {
            pistolBulletRef = ResourceManager.Load("Projectiles/PistolBullet");
        }

        if (pistolBulletRef)
        {
            Transform createBFrom = GunBone;
            if (createBFrom == null)
            {
                createBFrom = cachedTransform;
            }

            if (GunBone != null)
            {
                createBFrom.LookAt(Target.transform.position);
            }

            // The bullet spawns at GunBone aimed at the target, or at the tower's cachedTransform
            // with its current rotation when there is no bone.
            clone = Instantiate(pistolBulletRef, createBFrom.position, createBFrom.rotation) as GameObject;
            if (clone)
            {
                PistolBullet bullet = clone.GetComponent<PistolBullet>();
                if (bullet != null)
                {
                    bullet.Target = Target;
                    if (BaseBuilding)
                    {
                        bullet.Instigator = BaseBuilding.gameObject;

                        // Damage is the building's damage against the target's unit type (NONE
                        // when the target has no BaseSoldierAI), scaled by the ADJUST_SIGHTS buff
                        // only for enemy buildings and then truncated: 37 base with a 1.5 boost
                        // gives 55.
                        float tempPerkBoost = 1f;
                        if (BaseBuilding.enemyBuilding)
                        {
                            tempPerkBoost = BuffManager.Instance.GetBuffValue(false, BuffID.ADJUST_SIGHTS);
                        }

                        // An uncontrolled building hits player units exactly when it is an enemy
                        // building; a controlled building flips that, so a controlled enemy
                        // building sets false.
                        bullet.DamagePlayerUnits = !BaseBuilding.IsControlled ? BaseBuilding.enemyBuilding : !BaseBuilding.enemyBuilding;
                        BaseSoldierAI sai = Target.GetComponent<BaseSoldierAI>();
                        UnitTypes targetType = sai != null ? sai.unitType : UnitTypes.NONE;

                        bullet.Damage = (int)(BaseBuilding.Data.GetDamage(targetType) * tempPerkBoost);
                    }
                }
                Destroy(clone, 5.0f);   // autodestroy prefab attack
            }
        }
    }
}
