/*
 * Applies the Tactician leader talent. ActualAction checks the leader, attaches a particle effect
 * to it and starts the deMitigate coroutine, which once per second sets damage mitigation on
 * player soldiers within range of the leader until the leader dies, then resets them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///   <para>Tactician reduces the damage taken by player soldier units near the leader.</para>
/// </summary>
public class Tactician : TalentEffectBase
{
	private BaseSoldierAI m_leaderAI;

	private LeaderTalentValues m_values = new LeaderTalentValues();

	/// <summary>
	/// Holds the list read from BaseSoldierAI.PlayerInstances when this component is created;
	/// deMitigate walks it by index on each pass.
	/// </summary>
	private List<BaseSoldierAI> m_playerSoldierInstances = BaseSoldierAI.PlayerInstances;

	/// <summary>
	///   <para>Nearby friendlies take reduced damage while the leader is alive.</para>
	/// </summary>
	/// <param name="leader">Leader unit.</param>
	/// <param name="position">Position.</param>
	/// <param name="values">Values.</param>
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
		// A missing particle resource only skips the visual; the mitigation coroutine still
		// starts.
		UnityEngine.Object particlePrefab = Resources.Load("Particles/TacticianParticleLeader");
		if (particlePrefab)
		{
			GameObject particles = (UnityEngine.Object.Instantiate(particlePrefab, this.leaderObject.transform.position, Quaternion.identity) as GameObject);
			if (particles)
			{
				// Parented with a zeroed local transform so the effect sits on the leader and
				// follows it.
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
		base.StartCoroutine(deMitigate());
	}

	private IEnumerator deMitigate()
	{
		// Comparing squared range with squared distance avoids a square root: range 5 gives 25, so
		// a soldier 4 units away (16) is mitigated and one 6 away (36) is not.
		float rangeSquared = this.m_values.range * this.m_values.range;
		// With no player soldiers at the start, the coroutine ends without setting anything.
		if (this.m_playerSoldierInstances.Count <= 0)
		{
			yield break;
		}
		while (this.m_leaderAI.isAlive)
		{
			for (int index = 0; index < this.m_playerSoldierInstances.Count; index++)
			{
				// The leader itself is excluded and set to 1f on every pass, and soldiers who
				// leave range are reset on the next pass.
				if (ToolKit.SqrDistance2D(this.leaderObject.transform.position, this.m_playerSoldierInstances[index].transform.position) <= rangeSquared && this.m_playerSoldierInstances[index] != this.m_leaderAI)
				{
					this.m_playerSoldierInstances[index].SetMitigate(this.m_values.receivedDamage, true);
				}
				else
				{
					this.m_playerSoldierInstances[index].SetMitigate(1f, false);
				}
			}
			yield return new WaitForSeconds(1f);
		}
		// After the leader dies, every soldier is set back to 1f with mitigation off.
		for (int index = 0; index < this.m_playerSoldierInstances.Count; index++)
		{
			this.m_playerSoldierInstances[index].SetMitigate(1f, false);
		}
	}
}
