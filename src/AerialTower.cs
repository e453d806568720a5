/*
 * Fires this tower at its target when it has one and no squad retreat is ordered. It spawns a
 * short-lived cannon-fire effect and a homing parrot projectile from Resources. Damage comes from
 * the building data for the target's unit type, scaled by a buff for enemy buildings.
 */
using UnityEngine;

public class AerialTower : BaseTower
{
	//-- Inspector Configurable
	public Transform FirePosition;

	protected override void Attack()
	{
		if( !Target )
		{
			return;
		}

		//make sure this tower isn't attacking when we are in retreat or the base should be burning... Kills overlapping particle spam in the clouds.
		if( SquadManager.Instance.RetreatOrderGiven )
		{
			return;
		}

		// particle FX
		GameObject fxObj;
		// The effect is destroyed after five seconds. If the resource is missing, no effect plays.
		Object fxResource = Resources.Load( "Particles/CannonFire" );
		if( fxResource )
		{
			var pos = cachedTransform.position;
			// rot is the same Transform as cachedTransform, so LookAt turns the tower itself
			// toward the target.
			var rot = cachedTransform;
			rot.LookAt( Target.transform.position );

			fxObj = Instantiate( fxResource, pos, rot.rotation ) as GameObject;
			if( fxObj )
			{
				Destroy( fxObj, 5.0f );
			}
		}

		// projectile trajectory
		Object projectileResource = Resources.Load( "Projectiles/HomingParrot" );
		if( projectileResource )
		{
			var rot = cachedTransform;
			rot.LookAt( Target.transform.position );

			// Without a FirePosition, the projectile starts at the tower's own position.
			if( FirePosition != null )
			{
				fxObj = Instantiate( projectileResource, FirePosition.position, rot.rotation ) as GameObject;
			}
			else
			{
				fxObj = Instantiate( projectileResource, rot.position, rot.rotation ) as GameObject;
			}

			if( fxObj )
			{
				var proj = fxObj.GetComponent<HomingProjectile>();

				// The buff scales damage only on enemy buildings. The cast truncates: 33 × 1.5 =
				// 49.5 gives 49.
				var cViewMod = 1.0f;
				if( BaseBuilding && BaseBuilding.enemyBuilding )
				{
					cViewMod = BuffManager.Instance.GetBuffValue( false, BuffID.ADJUST_SIGHTS );
				}

				if( proj != null )
				{
					var targetAI = Target.GetComponent<BaseSoldierAI>();
					// A target without a BaseSoldierAI is treated as UnitTypes.NONE for the damage
					// lookup.
					var unitType = targetAI != null ? targetAI.unitType : UnitTypes.NONE;

					proj.Instigator = BaseBuilding.cachedGameObject;
					proj.Target = Target.transform;
					proj.Damage = (int) ( BaseBuilding.Data.GetDamage( unitType ) * cViewMod );
					proj.Shoot();
				}

				AudioManager.sharedInstance.PlaySound( "SFX/cannon_shot_0", true );
			}
		}
	}
}
