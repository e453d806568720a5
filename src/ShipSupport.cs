/*
 * A placeable ship support item. It spends one consumable unless a replay is running, shows a
 * smoke effect above the hit point and plays a sound. It then launches LaunchHanzo, which drops a
 * series of explosions at random spots around the target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipSupport : PlaceableItem
{
	internal int BlastCount=5;
	public override void ActualAction(Vector3 hitPos) {
		if (!ReplayManager.Instance.IsReplaying())
						MissionManager.Instance.UseConsumable(PowerupType.ShipSupport, 1);
		base.hitPos = hitPos;

		Object smokeFX = Resources.Load ("Particles/InsultingSword");
		if (smokeFX) {
						Quaternion rotation = Quaternion.identity;
						rotation.x = -1;
						rotation.y = 0;
						rotation.z = 0;
			hitPos.y = hitPos.y + 6.0f;
						GameObject newSmoke = Instantiate (smokeFX, hitPos, rotation) as GameObject;
						if (newSmoke) {
								Destroy (newSmoke, 3.5f);
						}
				}

		AudioManager.sharedInstance.PlaySound ("ship_support_used", true);

		StartCoroutine(LaunchHanzo());
	}


	private IEnumerator LaunchHanzo(){


		int blastDamage = UnitManager.Instance.GetUnitConsumablePower_STUN(PowerupType.ShipSupport);
				BlastCount = UnitManager.Instance.GetUnitConsumablePower_ENRAGE(PowerupType.ShipSupport);
		List<float> delays = new List<float>();

		float totalDuration = 0;
		float initialDelay = Random.Range(0.75f, 2.0f);
		totalDuration += initialDelay;
		// All delays are drawn up front so the duration bar shows the full time. For example, 5
		// blasts need a 0.75 to 2 second start plus 0.35 to 0.5 seconds each.
		for(int delayIndex = 0 ; delayIndex < BlastCount ; delayIndex++){
			float nextDelay = Random.Range(0.35f, 0.5f);
			totalDuration += nextDelay;
			delays.Add(nextDelay);
		}
		CallDurationBar(hitPos, Vector3.zero, totalDuration);
		yield return new WaitForSeconds(initialDelay);
		for(int currentBlast = 0 ; currentBlast < BlastCount ; currentBlast++)
		{
			Vector3 blastPosition = hitPos;
			// The offset falls between -m_Range/2 and m_Range/2 on each axis: m_Range 4 lands
			// blasts within 2 units on x and z.
			blastPosition.x += Random.Range(0, m_Range) - m_Range * 0.5f;
			blastPosition.z += Random.Range(0, m_Range) - m_Range * 0.5f;
			
			new ExplosiveDamage(null, blastPosition, 1.8f, blastDamage, null, 4, "SFX/explosion_0");
			yield return new WaitForSeconds(delays[currentBlast]);

		}
	}
}
