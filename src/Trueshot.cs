/*
 * Fires the leader's true-shot talent at the squad's current target. ActualAction stores the
 * leader and talent values, checks the leader and the target, turns toward the given location and
 * starts the DoShoot coroutine. DoShoot spawns hit effects on the target and the leader, plays a
 * sound, waits one second, checks the target again and then applies finalDamage. Whenever it gives
 * up or finishes, it calls StopSpecialAttack if leaderSquadMember is set.
 */
using System.Collections;
using UnityEngine;

public class Trueshot : TalentEffectBase
{
    /// <summary>
    /// DoShoot reads finalDamage from this field after its one-second wait, so it uses whatever
    /// values the most recent ActualAction stored.
    /// </summary>
    private LeaderTalentValues talentValues = new LeaderTalentValues();
    

    public override void ActualAction( GameObject skilledUnit , Vector3 location , LeaderTalentValues ltv )
    {
        this.leaderObject = skilledUnit;
        this.talentValues = ltv;

        // On an invalid leader the special attack is still ended, but only when leaderSquadMember
        // is available to receive the call.
        if( !IsLeaderValid() )
        {
            if( leaderSquadMember )
            {
                leaderSquadMember.StopSpecialAttack( );
            }

            return;
        }

        Squad.TargetObjective target = leaderSquadMember.GetSquad().GetTarget();

        // Check that we have a valid target
        if( target == null || target.IsValid == false )
        {
            leaderSquadMember.StopSpecialAttack( );

            return;
        }

        // A zero vector means no aim point, so a location at exactly the world origin never turns
        // the unit.
        if( location != Vector3.zero )
        {
            cachedTransform.LookAt( location );
        }

        StartCoroutine( DoShoot() );
    }

    private IEnumerator DoShoot()
    {
        SquadMemberAI squadMemberAI = leaderObject.GetComponent<SquadMemberAI>();

        if( squadMemberAI == null )
        {
            if( leaderSquadMember )
            {
                leaderSquadMember.StopSpecialAttack( );
            }
            
            yield break;
        }

        // The target is fetched again here from the SquadMemberAI's squad, so DoShoot does not
        // depend on the check made in ActualAction.
        Squad.TargetObjective target = squadMemberAI.GetSquad().GetTarget();

        // Check that we have a valid target
        if( target == null || target.IsValid == false )
        {
            if( leaderSquadMember )
            {
                leaderSquadMember.StopSpecialAttack( );
            }
            
            yield break;
        }

        Transform targetTransform = target.TargetTransform;

        // Show some 'hit' particle on the target and the activator
        if( targetTransform != null )
        {
            Object particlePrefab = ResourceManager.Load("Particles/TrueShotParticleUnit");

            if( particlePrefab )
            {
                GameObject particleObj = Instantiate( particlePrefab ) as GameObject;

                if( particleObj )
                {
                    // Parenting to the target makes the effect follow it, and a zero local
                    // position puts it on the target's pivot.
                    particleObj.transform.parent = targetTransform.transform;
                    particleObj.transform.localPosition = Vector3.zero;
                    particleObj.transform.localScale = Vector3.one;
                    Destroy( particleObj , 2f );
                }
            }

            // Show some 'hit' particle on the target and the activator
            Object hitMePrefab = ResourceManager.Load("Particles/TrueShotParticleLeader");

            if( hitMePrefab )
            {
                GameObject hitMeObj = Instantiate( hitMePrefab , leaderObject.transform.position , Quaternion.identity ) as GameObject;

                if( hitMeObj )
                {
                    // Facing the leader's effect toward the target makes it point along the shot.
                    hitMeObj.transform.LookAt( targetTransform.transform );
                    Destroy( hitMeObj , 2f );
                }
            }

            AudioManager.sharedInstance.PlaySound( "SFX/walker_true_shot" , true );
            yield return new WaitForSeconds( 1f );

            // The target can become invalid during the one-second wait, so validity is checked
            // again before any damage is dealt.
            if( target != null && target.IsValid )
            {
                // Deal damage to the target
                BaseSoldierAI soldier = target.soldier;

                if( soldier )
                {
                    // A target that has both a soldier and a building takes finalDamage on each of
                    // them.
                    soldier.Takehit( talentValues.finalDamage , eWeaponTypes.NONE , null , true );
                }

                Building building = target.building;

                if( building )
                {
                    building.Takehit( talentValues.finalDamage , null );
                }
            }
        }
        
        if( leaderSquadMember )
        {
            leaderSquadMember.StopSpecialAttack( );
        }
    }
}
