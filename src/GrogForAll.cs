using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Passive leader talent: while the leader is alive, the player's soldiers within range of it are
/// healed once a second by the heal share of their maximum hitpoints.
/// </summary>
public class GrogForAll : TalentEffectBase
{
	private BaseSoldierAI m_leaderAI;

	private LeaderTalentValues m_values = new LeaderTalentValues();

	private List<BaseSoldierAI> m_playerSoldierInstances = BaseSoldierAI.PlayerInstances;

	public override void ActualAction(GameObject leader, Vector3 position, LeaderTalentValues values)
	{
		this.leaderObject = leader;
		this.m_values = values;
		if (!this.IsLeaderValid())
		{
			return;
		}
		this.m_leaderAI = leader.GetComponent<BaseSoldierAI>();
		if (this.m_leaderAI == null)
		{
			return;
		}
		// The particles are parented to the leader so they follow it.
		Object particlePrefab = Resources.Load("Particles/GrogForAllParticleLeader");
		if (particlePrefab)
		{
			GameObject particles = Instantiate(particlePrefab, this.leaderObject.transform.position, Quaternion.identity) as GameObject;
			if (particles)
			{
				particles.transform.parent = leader.transform;
				particles.transform.localPosition = Vector3.zero;
				particles.transform.localScale = Vector3.one;
				particles.transform.localRotation = Quaternion.identity;
			}
			else
			{
				Debug.LogError("Unable to spawn Leader particles");
			}
		}
		StartCoroutine(HealAround());
	}

	/// <summary>
	/// The soldier list is the live shared one, so soldiers deployed later are healed too. The
	/// leader heals itself as well.
	/// </summary>
	private IEnumerator HealAround()
	{
		float rangeSquared = this.m_values.range * this.m_values.range;
		while (this.m_leaderAI != null && this.m_leaderAI.isAlive)
		{
			Vector3 center = this.leaderObject.transform.position;
			for (int index = 0; index < this.m_playerSoldierInstances.Count; index++)
			{
				BaseSoldierAI soldier = this.m_playerSoldierInstances[index];
				if (soldier == null || !soldier.isAlive)
				{
					continue;
				}
				if (ToolKit.SqrDistance2D(center, soldier.transform.position) <= rangeSquared)
				{
					// The cast truncates, so a share worth less than one hitpoint heals nothing.
					soldier.AddHitpoints((int)(this.m_values.heal * soldier.maxHitpoints));
				}
			}
			yield return new WaitForSeconds(1f);
		}
	}
}
