/*
 * A leader talent that shortens the skill button's cooldown whenever units die. ActualAction
 * subscribes to BaseSoldierAI.UnitDied, parents a particle effect to the leader and starts a
 * coroutine; each frame while the leader lives, the coroutine turns the counted deaths into a
 * cooldown reduction. OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections;

public class FeastOfSouls : TalentEffectBase
{
	public LeaderSkillUseButton skillButton;
	
	private int deathTollDuringRound = 0;
	private BaseSoldierAI units;
	private GameObject particles;
	
	private LeaderTalentValues bufferTalentValues = new LeaderTalentValues();
	
    /// <summary>
    /// Effect and set across the leaders units
    /// </summary>
    public override void ActualAction(GameObject ownerGameObject, Vector3 buffTargetPos, LeaderTalentValues talentValues)
    {		
		leaderObject = ownerGameObject;
		bufferTalentValues = talentValues;
		
		if (!IsLeaderValid()) return;
		
		units = ownerGameObject.GetComponent<BaseSoldierAI>();
		
		if (units == null)
		{
			return;
		}
		
		BaseSoldierAI.UnitDied += HandleUnitDied;
		
		Object tmpParticle = Resources.Load("Particles/" + "GrogForAllParticleLeader");
		
		if (tmpParticle)
		{
			// Spawn the particle at the leader's feat, so he doesn't look overly OP
			particles = Instantiate(tmpParticle, leaderObject.transform.position, Quaternion.identity) as GameObject;
			if ( particles )
			{
				particles.transform.parent = ownerGameObject.transform;
				particles.transform.localPosition = Vector3.zero;
				particles.transform.localScale = Vector3.one;
				particles.transform.localRotation = Quaternion.identity;			
			}
			else
			{
				Debug.LogError("Unable to spawn Leader particles");
			}
		}
		
		StartCoroutine( UpdateCooldown() );
    }
	
	IEnumerator UpdateCooldown()
	{
		float oldCooldown = bufferTalentValues.cooldown;
		while(units.isAlive)
		{
			if (deathTollDuringRound > 0)
			{
				// The reduction is the talent cooldown captured at start times the deaths since
				// the last check; a cooldown of 10 with 2 deaths reduces it by 20.
				skillButton.ReduceCooldown(oldCooldown * deathTollDuringRound);
				deathTollDuringRound = 0;
			}
			yield return null;
		}
	}
	
	private void OnDestroy()
	{
		BaseSoldierAI.UnitDied -= HandleUnitDied;
	}
	
	/// <summary>
	/// Counts every UnitDied raise without checking which unit died.
	/// </summary>
	private void HandleUnitDied(BaseSoldierAI unitObject)
	{
		++deathTollDuringRound;
	}
}
