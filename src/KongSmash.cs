using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A ground smash applied once on construction: it plays the sound and damages every living enemy
/// unit and every attackable building within the area.
/// </summary>
public class KongSmash
{
	public KongSmash(GameObject sender, Vector3 position, float area, int damage, string audioClip)
	{
		if ((bool)AudioManager.sharedInstance && !string.IsNullOrEmpty(audioClip))
		{
			AudioManager.sharedInstance.PlaySound(audioClip);
		}

		// Squared 2D distances avoid a square root; strictly inside the area only.
		float areaSqr = area * area;
		List<BaseSoldierAI> enemySoldiers = BaseSoldierAI.EnemyInstances;
		// Walks backwards so a unit leaving the list when hit does not skip the next one.
		for (int i = enemySoldiers.Count - 1; i >= 0; i--)
		{
			BaseSoldierAI enemySoldier = enemySoldiers[i];
			if (enemySoldier == null || !enemySoldier.isAlive)
			{
				continue;
			}
			if (ToolKit.SqrDistance2D(position, enemySoldier.cachedTransform.position) < areaSqr)
			{
				enemySoldier.Takehit(damage, eWeaponTypes.CANNON, sender, true);
			}
		}

		List<Building> buildings;
		Building.GetBuildingsInRange(out buildings, position, area);
		for (int i = buildings.Count - 1; i >= 0; i--)
		{
			Building building = buildings[i];
			if (building && building.Attackable())
			{
				building.Takehit(damage, sender, eWeaponTypes.NONE);
			}
		}
	}
}
