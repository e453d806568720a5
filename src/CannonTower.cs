/*
 * A tower that fires cannonballs at its current target. Attack stops early if there is no target
 * or a retreat has been ordered. Otherwise it aims the gun and plays a muzzle particle. It loads
 * the ball prefab once into a static field shared by all towers, then creates a ball and sets its
 * damage and targeting from the building's data.
 */
using System;
using UnityEngine;

public class CannonTower : BaseTower
{
	private static UnityEngine.Object cannonBallPrefab;

	static CannonTower()
	{
	}

	public override void Start()
	{
		base.Start();
		// Preloads the same path that Attack later loads.
		ResourceManager.Preload("Projectiles/CannonBall", null);
	}

	protected override void Attack()
	{
		if (!this.Target)
		{
			return;
		}
		if (SquadManager.Instance.RetreatOrderGiven)
		{
			return;
		}
		this.PlaySound("SFX/cannon_shot_");
		// The ball spawns at the gun bone, or at the tower itself if there is none; the muzzle
		// effect uses the shoot base, or the gun bone.
		Transform transform = this.GunBone;
		Transform transform2;
		if (this.ShootBase != null)
		{
			transform2 = this.ShootBase;
		}
		else
		{
			transform2 = this.GunBone;
		}
		if (transform == null)
		{
			transform = this.cachedTransform;
		}
		if (this.GunBone != null)
		{
			this.GunBone.LookAt(this.Target.transform.position);
		}
		if (transform2)
		{
			transform2.LookAt(this.Target.transform.position);
			ParticleManager.sharedInstance.SpawnParticle("Particles/Cannon_Shot_01", transform2.position, transform2.forward, -1f);
		}
		// Loaded on the first shot and then reused by every CannonTower.
		if (!CannonTower.cannonBallPrefab)
		{
			CannonTower.cannonBallPrefab = ResourceManager.Load("Projectiles/CannonBall", null);
		}
		if (CannonTower.cannonBallPrefab)
		{
			GameObject @object = UnityEngine.Object.Instantiate(CannonTower.cannonBallPrefab, transform.position, transform.rotation) as GameObject;
			if (@object)
			{
				CannonBall component = @object.GetComponent<CannonBall>();
				if (component != null)
				{
					component.Instigator = this.BaseBuilding.cachedGameObject;
					component.Target = this.Target;
					if (this.BaseBuilding)
					{
						float factor = 1f;
						bool isEnemyControl = this.BaseBuilding.enemyBuilding;
						// Only enemy buildings scale damage by the ADJUST_SIGHTS buff: base damage
						// 40 with factor 1.25 gives 50, and the int cast drops any fraction.
						if (isEnemyControl)
						{
							factor = BuffManager.Instance.GetBuffValue(false, BuffID.ADJUST_SIGHTS);
						}
						// True exactly when IsControlled and enemyBuilding differ: a controlled
						// player building gives true, and so does an uncontrolled enemy building;
						// both true or both false gives false.
						component.DamagePlayerUnits = ((!this.BaseBuilding.IsControlled || !this.BaseBuilding.enemyBuilding) && (this.BaseBuilding.IsControlled || this.BaseBuilding.enemyBuilding));
						BaseSoldierAI component2 = this.Target.GetComponent<BaseSoldierAI>();
						// A target without BaseSoldierAI looks up damage as UnitTypes.NONE.
						UnitTypes unitType = (!(component2 != null)) ? UnitTypes.NONE : component2.unitType;
						component.DamageBuildings = this.BaseBuilding.IsControlled;
						component.Damage = (int)((float)this.BaseBuilding.Data.GetDamage(unitType) * factor);
						component.Speed = 5f;
						component.Height = 3f;
					}
				}
				// The ball is destroyed after 5 seconds, even if it never explodes.
				UnityEngine.Object.Destroy(@object, 5f);
			}
		}
	}
}
