/*
 * Spawns a projectile from an animation event and aims it at a stored target. SetValues records
 * the target, the shooter, the damage, the splash radius and a timer value. Do creates the prefab
 * at the parent's position and sets it up as a homing or a ballistic projectile, depending on
 * which of those components it has.
 */
using UnityEngine;

public class ActionFireProjectile : AnimAction
{
	public GameObject projectile;
	public float Speed = 8.0f;
	public float Offset = 2.0f;

    int damage;
    float splashRadius;
    float effectDuration;
    GameObject targetObject;
    BaseSoldierAI shooter;

    /// <summary>
    /// The base is always given true, whatever addEvent is passed.
    /// </summary>
    public ActionFireProjectile(GameObject _parent, bool addEvent = true)
    : base(_parent, true)
    {
        
    }

    public void ResetValue()
    {
        targetObject = null;
        shooter = null;
        damage = 0;
        splashRadius = 0;
        effectDuration = 0;
    }
	
	public void SetValues(Squad.TargetObjective target, BaseSoldierAI ai, int damage, float rad = 0f, float speed = 0.0f)
	{
		targetObject = target.TargetGameObject;
		shooter = ai;
		this.damage = damage;
        splashRadius = rad;
        // The value passed as speed is stored as an effect duration and used only as a Molotov's
        // explode timer.
        effectDuration = speed;
	}

	public override void Do()
	{
		if(Parent == null)
		{
			return;
		}
		
		if(targetObject == null)
		{
			return;
		}
		
        if (projectile == null)
        {
            return;
        }
        
		GameObject missile = (GameObject)MonoBehaviour.Instantiate(projectile);

		if(missile)
		{
            // Each spawned missile is destroyed after five seconds, even if it never reaches its
            // target.
            GameObject.Destroy(missile, 5.0f);
			missile.transform.position = Parent.transform.position;
			
			// do the projectile shoot
			HomingProjectile hProj = missile.GetComponent<HomingProjectile>();
			if(hProj)
			{
				hProj.Damage = damage;
				hProj.Instigator = Parent;
				hProj.Target = targetObject.transform;
				// Homing shots use this action's Speed and Offset fields, not any values from
				// SetValues.
				hProj.Shoot(Speed, Offset);
			}
			else
			{
                BallisticProjectile bProj = missile.GetComponent<BallisticProjectile>();
                if (bProj)
                {
					// The ballistic path reads the shooter, so SetValues must have been given a
					// non-null soldier.
					bProj.Instigator = shooter.cachedGameObject;
					bProj.Target = targetObject;
                    // An enemy shooter damages only player units, and any other shooter damages
                    // only buildings.
                    bProj.DamagePlayerUnits = shooter.IsEnemy();
                    bProj.DamageBuildings = !shooter.IsEnemy();
					bProj.Damage = damage;
                    bProj.SplashRadius = splashRadius;

                    Molotov molotov = bProj as Molotov;
                    if (molotov)
                    {
                        molotov.timerToExplode = effectDuration;
                    }
				}
			}
		}
	}
}
