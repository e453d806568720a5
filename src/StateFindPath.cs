/*
 * Handles a squad member's path-finding state. Execute waits while the unit cheers or lacks a
 * valid target, switches to Attack once in range, asks FollowTarget for a destination when the
 * agent has no path, and after the path is computed either diverts to a wall link or switches to
 * Move. FollowTarget turns the squad's target into a navmesh point: the near end of an off-mesh
 * link, a sampled point near a transform, or a jittered point near a position.
 */
using UnityEngine;

[System.Serializable]
public class StateFindPath : FSMState<SquadMemberAI, SquadMemberAI.States>
{
	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.FindPath; } }

	public override void Enter()
	{
		if (!entity) return;

		entity.DisableObstacleAvoidance(false);

		entity.StopCurrentPath();
		
		entity.PlayIdle();
		
		// Always allow traversing wall as we assume that unit sensor has detect wall and removed from path
		entity.IgnoreWalls(true);
	}

	bool FollowTarget()
	{
		if (entity == null) return false;

		NavMeshAgent agent = entity.GetNavAgent();
		if (!agent || !agent.isOnNavMesh) return false;
		
		Squad squad = entity.GetSquad();
		if(!squad) return false;
		
		Squad.TargetObjective target = squad.GetTarget();
		if(target == null) return false;
		
		Vector3 targetPosition = target.TargetPosition;
		
		if(target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform) {			
			OffMeshLink link = target.TargetGameObject.GetComponent<OffMeshLink>();
			
			// A target carrying an off-mesh link is approached at its nearer end rather than
			// sampled.
			if(link) {
				float edgeDistanceOnLinkStart = 0.0f;
				GetDistanceToOffMeshLink(link,entity.cachedTransform.position,out targetPosition,out edgeDistanceOnLinkStart);				
				// The second argument tells SetDestination whether the unit has just come from
				// Move.
				return entity.SetDestination(targetPosition,entity.GetPreviousState() == SquadMemberAI.States.Move);
			}
			
			// Samples within half the attack range, e.g. 5 units for AttackRange 10.
			float maxSamplingTargetDistance = squad.AttackRange*0.5f;

			// Try sampling point closer to the unit but if there is none, try finding any valid point on navmesh.
			// As we're going to see the target, we would want to  walk towards it.
			if(!target.GetClosestPositionOnNavMesh(entity.cachedTransform.position, ref targetPosition, 0.25f,maxSamplingTargetDistance, true) 
				&& !target.GetClosestPositionOnNavMesh(entity.cachedTransform.position,ref targetPosition,0.25f, 0.0f, false))
			{
				return false;
			}
		}
		
		if(target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position) {
			NavMeshHit navMeshHit;
			
			if(!NavMesh.SamplePosition(targetPosition,out navMeshHit,0.5f,BaseSoldierAI.m_NavMeshLayerWithWalls))
				return false;
			
			// Jitters the point up to 1 unit in x and z, then samples again within 1 unit so it
			// stays on the navmesh; each call yields a slightly different point.
			targetPosition.x = navMeshHit.position.x + Random.Range(-1.0f,1.0f);
			targetPosition.z = navMeshHit.position.z + Random.Range(-1.0f,1.0f);
		
			if(!NavMesh.SamplePosition(targetPosition,out navMeshHit,1.0f,BaseSoldierAI.m_NavMeshLayerWithWalls))
				return false;
			
			targetPosition = navMeshHit.position;
		}
		
		bool result = entity.SetDestination(targetPosition,entity.GetPreviousState() == SquadMemberAI.States.Move);
	
		return result;
	}
	
	/// <summary>
	/// Picks the link end nearer to position in 2D and reports the distance to the other, farther
	/// end; e.g. start 2 away and end 5 away gives the start position and 5. A null link gives
	/// zero, float.MaxValue and false.
	/// </summary>
	public bool GetDistanceToOffMeshLink(OffMeshLink link,Vector3 position, out Vector3 linkEdgePosition, out float edgeDistanceOnLinkStart )
	{
		if(link == null) 
		{
			linkEdgePosition = Vector3.zero;
			edgeDistanceOnLinkStart = float.MaxValue;
			return false;
		}
		
		float edgeDistanceToStart = ToolKit.Distance2D(link.startTransform.position,position);
		float edgeDistanceToEnd = ToolKit.Distance2D(link.endTransform.position,position);
		
		linkEdgePosition = edgeDistanceToStart < edgeDistanceToEnd ? link.startTransform.position : link.endTransform.position;
		edgeDistanceOnLinkStart = edgeDistanceToStart < edgeDistanceToEnd ? edgeDistanceToEnd : edgeDistanceToStart;
		
		return true;
	}
	
	public override void Execute (float deltaTime)
	{
		if(!entity) 
		{
			Debug.LogError("Entity is invalid");
			return;
		}
		
		if(entity.IsCheering()) 
			return;
		
		if(!entity.IsTargetValid())
			return;

		if(entity.IsInAttackRange()) {
			entity.ChangeState(SquadMemberAI.States.Attack);
			return;
		}
			
		NavMeshAgent agent = entity.GetNavAgent();
		if(!agent)
			return;

		// A path is requested only when none exists or is pending, so a failing FollowTarget is
		// retried on later frames.
		if (!agent.hasPath && !agent.pathPending) {
			if (!FollowTarget ())
				return;
		}

		// we have to wait for the soldier feet is near the target position
		// when agent.remaining distance value is 0, mean the agent is still at the path start
		if (!agent.hasPath)
			return;

		// wait for new path
		if(agent.pathPending)
			return;
		
		// If we found any obstacle we want to attack we should overwrite our target
		if(FollowOverrideTargetAlongPath())
			return;
		
		entity.ChangeState(SquadMemberAI.States.Move);
	}
	
	bool FollowOverrideTargetAlongPath()
	{
		NavMeshAgent navAgent = entity.GetNavAgent();
		if(!navAgent)
			return false;
		
		Squad squad = entity.GetSquad();
		Squad.TargetObjective target = squad.GetTarget();
		
		if(target == null)
			return false;

		float maxRange;
		// Skipped once an override target is set.
		if (squad.overrideTarget == null)
		{
			int wallId = NavMesh.GetAreaFromName("Wall");
			// Uses the link being traversed if there is one, else the next one on the path.
			OffMeshLinkData nextLinkData = !navAgent.currentOffMeshLinkData.valid ? navAgent.nextOffMeshLinkData : navAgent.currentOffMeshLinkData;

			if (nextLinkData.valid && nextLinkData.offMeshLink != null && nextLinkData.offMeshLink.area == wallId)
			{
				Vector3 linkEdgePosition = Vector3.zero;
				float edgeDistanceOnLinkStart = float.MaxValue;
				GetDistanceToOffMeshLink(nextLinkData.offMeshLink,entity.cachedTransform.position,out linkEdgePosition,out edgeDistanceOnLinkStart);

				float sqrDistToTarget = target.GetSqrDistanceToTarget(linkEdgePosition);
				maxRange = squad.AttackRange * 0.9f;

				// With AttackRange 10 the limit is 9, compared squared (81); a target farther than
				// that from the near link end makes the wall link the override target and halts
				// the agent.
				if (sqrDistToTarget > maxRange * maxRange)
				{
					navAgent.ResetPath();
					navAgent.Stop();
					squad.SetOverrideTarget(nextLinkData.offMeshLink.gameObject);

					// Returning true keeps the unit in FindPath instead of switching to Move.
					return true;
				}
			}
		}
		
		return false;
	}

	public override void Exit ()
	{
		if (!entity) return;
		entity.ResetObstacleAvoidance();
	}
}
