/*
 * Applies one explosion at a point. It plays a sound and spawns a pooled particle effect, then
 * deals the same damage to every living soldier on the targeted side within a flat radius, and to
 * attackable buildings in range unless building damage is turned off. The constructor does all of
 * this, so creating an instance is the whole effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplosiveDamage
{
	public ExplosiveDamage(GameObject sender, Vector3 position, float distance, int damage, GameObject particlesPrefab = null, float scale = 1f, string audioClip = "SFX/explosion_0", bool isEnemyAttack = true, bool damageBuildings = true, float maxLifeTime = -1f, bool scaleParticles = true)
	{
		// With no prefab passed in, the default explosion is loaded and scaling is switched off,
		// so the scale argument is ignored for it.
		if (particlesPrefab == null)
		{
			GameObject prefab = ResourceManager.Load("Particles/Explosions/Explosion01_Prefab") as GameObject;
			particlesPrefab = prefab;
			scaleParticles = false;
		}
		position.y += 0.1f;
		if ((bool)AudioManager.sharedInstance)
		{
			AudioManager.sharedInstance.PlaySound(audioClip);
		}
		if (particlesPrefab != null)
		{
			Quaternion rotation = Quaternion.identity;
			if (scaleParticles)
			{
				rotation.x = 1f;
			}
			rotation.y = 0f;
			rotation.z = 0f;
			GameObject gameObject = ObjectPoolManager.CreatePooledParticle(particlesPrefab, position, rotation);
			if ((bool)gameObject)
			{
				if (scaleParticles)
				{
					gameObject.transform.localScale *= scale;
				}
				if (maxLifeTime > 0f)
				{
					Object.Destroy(gameObject, maxLifeTime);
				}
			}
		}
		// Squared 2D distances are compared, so no square root is needed. A distance of 5 gives
		// 25, and a soldier exactly 5 units away is not hit, because the test is strict.
		float sqrRange = distance * distance;
		// An enemy attack hurts the player's soldiers; otherwise it hurts the enemy's soldiers.
		List<BaseSoldierAI> list = ((!isEnemyAttack) ? BaseSoldierAI.PlayerInstances : BaseSoldierAI.EnemyInstances);
		for (int i = list.Count - 1; i >= 0; i--)
		{
			BaseSoldierAI baseSoldierAI = list[i];
			if ((bool)baseSoldierAI && baseSoldierAI.isAlive)
			{
				float sqrDistance = ToolKit.SqrDistance2D(position, baseSoldierAI.cachedTransform.position);
				if (sqrDistance < sqrRange)
				{
					baseSoldierAI.Takehit(damage, eWeaponTypes.CANNON, sender);
				}
			}
		}
		if (!damageBuildings)
		{
			return;
		}
		// Whether the sender is null is passed to each building, which decides through Attackable
		// whether the hit may damage it.
		bool flag = sender == null;
		List<Building> outResults;
		Building.GetBuildingsInRange(out outResults, position, distance);
		for (int i = outResults.Count - 1; i >= 0; i--)
		{
			Building building = outResults[i];
			if ((bool)building && building.Attackable(flag))
			{
				building.Takehit(damage, sender);
			}
		}
	}
}
