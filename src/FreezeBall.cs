/*
 * When it explodes, the ball stuns every player soldier within splashRadius for 3 seconds, damages
 * each of them, and then destroys itself.
 */
using UnityEngine;

public class FreezeBall : BallisticProjectile 
{
	protected override void Explode()
	{
		int i;

		System.Collections.Generic.List<BaseSoldierAI> soldierAIList = BaseSoldierAI.PlayerInstances;
		Vector3 vec = cachedTransform.position;
		// Compared with squared 2D distances so no square root is needed; for example, a radius of
		// 4 gives 16.
		float sqrRange = splashRadius * splashRadius;
		for( i=(soldierAIList.Count - 1); i>=0; --i)
		{
			BaseSoldierAI ai = soldierAIList[i];
			if(! ai)
			{
				continue;
			}
			Vector3 enemyPos = ai.cachedTransform.position;
			float dist = ToolKit.SqrDistance2D(vec,enemyPos);
			if(dist <= sqrRange)
			{
				ai.SetStunned(3f);
				ai.Takehit(damage, eWeaponTypes.NONE, null, true, false);
			}
		}

		GameObject.Destroy(gameObject);
	}
	
}
