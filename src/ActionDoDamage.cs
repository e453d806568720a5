/*
 * Holds one pending effect of an animation event and applies it when Do runs: a heal on one
 * soldier, a hit on one soldier or building, or area damage around a point. A SetValues overload
 * chooses the kind and fills the fields, and ResetValue clears them so the object can be reused.
 * Do checks area damage first, then heal, then a soldier target, then a building target.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActionDoDamage : AnimAction
{
	bool isAreaDamage;
	bool isHeal;
	int amount;
	float radius;
	eWeaponTypes weaponType;
	BaseSoldierAI targetSoldier;
	Building targetBuilding;
	UnityEngine.Vector3 center;

	public void ResetValue()
	{
		targetBuilding = null;
		targetSoldier = null;
		isAreaDamage = false;
		isHeal = false;
		amount = 0;
		radius = 0f;
	}

	/// <summary>
	/// Only the heal fields are set, and an area flag left from earlier still wins in Do, so call
	/// ResetValue first when the object is reused.
	/// </summary>
	public void SetValues(BaseSoldierAI soldier, int healAmount)
	{
		targetSoldier = soldier;
		amount = healAmount;
		isHeal = true;
	}
	
	/// <summary>
	/// A soldier target takes precedence over a building; the damage always applies to that single
	/// target.
	/// </summary>
	public void SetValues( Squad.TargetObjective to, int damage, eWeaponTypes type, bool critical = false )
	{
		if( to.soldier ) targetSoldier = to.soldier;
		else if ( to.building ) targetBuilding = to.building;
		
		SetDamage( damage, type, critical );
	}

	void SetDamage(int damage, eWeaponTypes type, bool critical)
	{
		weaponType = type;
		amount = damage;
		// Clearing the area flag makes Do take one of the single-target branches.
		isAreaDamage = false;
	}

	public void SetValues(Vector3 position, int damage, float damageRadius, eWeaponTypes type)
	{
		radius = damageRadius;
		center = position;
		weaponType = type;
		amount = damage;
		isAreaDamage = true;
	}
	
	public override void Do()
	{
		if(isAreaDamage)
		{
			// Comparing squared distances avoids a square root: with a radius of 3, soldiers whose
			// squared 2D distance is below 9 are hit, and one exactly on the edge is not.
			float damageRadiusSqr = radius * radius;
			
			List<BaseSoldierAI> enemySoldiers = BaseSoldierAI.EnemyInstances;
			// Walking the list backwards keeps the remaining indices valid if a hit removes a
			// soldier from the shared enemy list.
			for(int i = enemySoldiers.Count - 1; i >= 0; i--)
			{
                BaseSoldierAI enemySoldier = enemySoldiers[i];
                if(enemySoldier == null)
                {
                    continue;
                }
                
                if(!enemySoldier.isAlive)
                {
                    continue;
                }

                float distanceSqr = ToolKit.SqrDistance2D(center, enemySoldier.cachedTransform.position);
                if (distanceSqr < damageRadiusSqr)
                {
                    // Soldiers caught in the area always take cannon-type damage, whatever
                    // weaponType was set.
                    enemySoldier.Takehit(amount, eWeaponTypes.CANNON, Parent, true);
                }
			}

            List<Building> buildings;
            // Buildings are gathered by a range query around the same center, and those that are
            // not attackable are skipped.
            Building.GetBuildingsInRange(out buildings, center, radius);

            for (int i = 0; i < buildings.Count; i++)
            {
                Building currentBuilding = buildings[i];

                if (!currentBuilding)
                {
                    continue;
                }

                if (!currentBuilding.Attackable())
                {
                    continue;
                }

				// Buildings in the area are hit with weapon type NONE.
				currentBuilding.Takehit( amount, Parent, eWeaponTypes.NONE );
            }
        }
        else if(isHeal)
		{
			if ( targetSoldier )
				targetSoldier.Heal(amount, Parent, false);
		}
        else if(targetSoldier)
		{
			// do damage
			targetSoldier.Takehit(amount, weaponType, Parent, true);
		}
        else if(targetBuilding)
		{
			// do damage
			targetBuilding.Takehit(amount, Parent, weaponType, false );
		}
    }
}
