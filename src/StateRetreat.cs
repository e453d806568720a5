/*
 * Sends a squad member back to the spawn zone's retreat point and marks it ReadyForExtraction when
 * the retreat ends. Enter picks and snaps the destination or ends at once for enemies or when no
 * spawn zone exists; Execute finishes on arrival, on death, or when the 17–20 second deadline in
 * _retreatTime passes.
 */
using UnityEngine;

[System.Serializable]
public class StateRetreat : FSMState<SquadMemberAI, SquadMemberAI.States> {
	private Vector3 _targetPosition;
	private float _retreatTime = -1.0f;

	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Retreat; } }

	public override void Enter()
	{
		// The deadline is set before the entity check, so it is in place on every path through
		// Enter.
		_retreatTime = Time.time + Random.Range(17f, 20f);
		if (!entity)
		{
			return;
		}

		if (entity.IsEnemy())
		{
			entity.ReadyForExtraction = true;
			entity.Idle();
			return;
		}

		entity.UseBetterObstacleAvoidance();
		if (SpawnZone.instance == null) {
			// this may happen when our interface is initialized prior a map or the soldier is dead
			entity.ReadyForExtraction = true;
			entity.Idle();
			return;
		}

		NavMeshAgent nav = entity.GetNavAgent();
		if (!nav)
		{
			entity.PlayWalk();
			if (ReplayManager.Instance.IsRecording())
			{
				Vector3 targetPos = (Vector3)SpawnZone.instance.GetRetreatTargetPoint(entity.cachedTransform.position);
				// The recorded point is raised 4 units and clamped to 12–20 in height: y 10 gives
				// 14, y 18 gives 20.
				targetPos.y = Mathf.Min(20f, Mathf.Max(12f, targetPos.y + 4f));
				ReplayManager.Instance.RecordEvent(new MoveToUnitEvent(entity.gameObject, targetPos, true));
			}
			return;
		}

		_targetPosition = (Vector3)SpawnZone.instance.GetRetreatTargetPoint(entity.cachedTransform.position);

		NavMeshHit hit;
		if (NavMesh.SamplePosition(_targetPosition, out hit, 0.5f, BaseSoldierAI.m_NavMeshLayer))
		{
			_targetPosition = hit.position;
		}
		else if (NavMesh.SamplePosition(_targetPosition, out hit, 4f, BaseSoldierAI.m_NavMeshLayer))
		{
			_targetPosition = hit.position;
		}
		else
		{
			// With no navmesh within 4 units of the retreat point, a zero deadline makes the next
			// Execute end the retreat.
			_retreatTime = 0;
		}
		entity.SetDestination(_targetPosition, true);
		nav.Resume();
		entity.PlayWalk();
	}

	public override void Execute(float dt)
	{
		if (!entity)
		{
			return;
		}

		if (entity.ReadyForExtraction)
		{
			// already retreated
			return;
		}

		if (_retreatTime < Time.time)
		{
			entity.DisableObstacleAvoidance(true);
			entity.ReadyForExtraction = true;
			entity.Idle();
			return;
		}

		if (!entity.isAlive)
		{
			entity.ReadyForExtraction = true;
			return;
		}

		if (!entity.ReadyForExtraction) {
			// This is a squared distance, so the retreat ends within about 1.41 flat units of the
			// target.
			float flatDistance = ToolKit.SqrDistance2D(entity.cachedTransform.position, _targetPosition);
			if (flatDistance < 2.0f) {
				entity.DisableObstacleAvoidance(true);
				entity.ReadyForExtraction = true;
				entity.Idle();
			} else if (SpawnZone.instance && SpawnZone.instance.IsPointInside(entity.cachedTransform.position))
			{
				// Отсчитываем время внутри зоны назначения
				_retreatTime -= Time.fixedDeltaTime * 10f;
			}
		}
	}

	public override void Exit()
	{
		if(entity.GetSquad().IsRetreating && !entity.ReadyForExtraction)
		{
			Debug.LogError("We are exiting Retreat state while squad is retreating!");
		}
	}
}
