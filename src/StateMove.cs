/*
 * Moves a squad member toward its squad's objective and decides each frame whether it should
 * attack, stop, re-plan or recover from being stuck. Execute checks its exits in a fixed order: no
 * path, invalid target, weapon in range, arrival, periodic re-targeting through FollowCommand,
 * then the stuck check in UnitReborn. targetPos is shared by FollowCommand, Enter and IsArrived,
 * and is the point arrival is measured against. Enter must reset the timers and last-check
 * position so that a re-entered state neither re-targets nor judges stuck from stale values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StateMove : FSMState<SquadMemberAI, SquadMemberAI.States> {
	[System.NonSerialized]
	private float _nextPathUpdate = -1.0f;
	[System.NonSerialized]
	public float RepathInterval = 0.5f;
	private Vector3 targetPos;

	/// <summary>
	/// Starting at -1 lets the first UnitReborn call pass its one-second gate at once.
	/// </summary>
	private float _lastCheckTime = -1.0f;
	/// <summary>
	/// Starting at infinity makes the first measured distance infinite, so the first check can
	/// never report the unit as stuck.
	/// </summary>
	private Vector3 _lastCheckPosition = new Vector3(float.PositiveInfinity, 0f, 0f);

	public override SquadMemberAI.States StateID { get { return SquadMemberAI.States.Move; } }

	// Returns false if we need to change state
	private bool FollowCommand()
	{
		// The timer is pushed forward before any early return, so a failed attempt also waits
		// RepathInterval before the next try.
		_nextPathUpdate = Time.time + RepathInterval;

		Squad squad = entity.GetSquad();
		if (!squad)
		{
			return false;
		}

		NavMeshAgent nav = entity.GetNavAgent();
		if (!nav)
		{
			return false;
		}

		if (nav.pathPending)
		{
			return false;
		}

		Squad.TargetObjective target = squad.GetTarget();
		if (target == null)
		{
			return false;
		}

		targetPos = target.TargetPosition;

		if (target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
		{
			// Handle navmesh links
			OffMeshLink link = target.TargetGameObject.GetComponent<OffMeshLink>();
			if (link && link.activated)
			{
				// When the target carries an active off-mesh link, the member heads for the link
				// end nearest to it; with no such end it falls back to FindPath.
				Transform closest = link.GetClosestLink(entity.cachedTransform.position);
				if (closest)
				{
					targetPos = closest.position;
					return entity.SetDestination(targetPos, true);
				}
				entity.ChangeState(SquadMemberAI.States.FindPath);
				return false;
			}

			// First asks for a navmesh point at 80% of the squad's attack range from the target,
			// e.g. range 10 gives 8, so the unit stops within firing distance.
			if (!target.GetClosestPositionOnNavMesh(entity.cachedTransform.position, ref targetPos, 0.25f, squad.AttackRange * 0.8f, true))
			{
				// Второй попыткой ищем без учета AttackRange
				if (!target.GetClosestPositionOnNavMesh(entity.cachedTransform.position, ref targetPos, 0.25f, 0f, false))
				{
					entity.ChangeState(SquadMemberAI.States.FindPath);
					return false;
				}
			}
		}

		if (target.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position)
		{
			NavMeshHit hit;
			if (!NavMesh.SamplePosition(targetPos, out hit, 0.5f, BaseSoldierAI.m_NavMeshLayerWithWalls))
			{
				entity.ChangeState(SquadMemberAI.States.FindPath);
				return false;
			}

			// Находим какую-нибудь точку около primary target для рассредоточения войска
			Vector3 dir = hit.position;
			// The sampled point is shifted by up to 1 unit on x and z; the shift is kept only if
			// it snaps back onto the navmesh within 1 unit, otherwise the unshifted sample is
			// used.
			Vector3 newTarget = new Vector3(dir.x + Random.Range(-1.0f, 1.0f), hit.position.y, hit.position.z + Random.Range(-1.0f, 1.0f));
			if (NavMesh.SamplePosition(newTarget, out hit, 1f, BaseSoldierAI.m_NavMeshLayerWithWalls))
			{
				targetPos = hit.position;
			}
		}

		bool ret = entity.SetDestination(targetPos, true);
		return ret;
	}

	public override void Enter()
	{
		if (!entity) {
			return;
		}

		entity.UseBetterObstacleAvoidance();
		entity.IgnoreWalls(false);

		NavMeshAgent nav = entity.GetNavAgent();
		if (nav)
		{
			if (nav.hasPath)
			{
				// An existing path is resumed, and its destination becomes the arrival point until
				// FollowCommand picks a new one.
				nav.Resume();
				targetPos = nav.destination;
			}
		}

		entity.PlayWalk();
		// The extra 0 to 0.5 seconds of jitter spreads the first re-target of members who enter
		// this state together.
		_nextPathUpdate = Time.time + RepathInterval + Random.Range(0f, 0.5f);
		_lastCheckTime = -1.0f;
		_lastCheckPosition = new Vector3(float.PositiveInfinity, 0f, 0f);
	}

	public override void Execute(float dt)
	{
		if (!entity || !entity.isAlive) {
			return;
		}

		NavMeshAgent nav = entity.GetNavAgent();
		if (nav == null || !nav.enabled) {
			return;
		}

		// Если оказались без пасса -> ищем новый путь
		if (!nav.hasPath) {
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}

		// Выходим если цель больше не валидна
		if (!entity.IsTargetValid()) {
			entity.ChangeState(SquadMemberAI.States.FindPath);
			return;
		}

		Squad squad2 = entity.GetSquad();

		// Стреляем если можно
		if (WeaponCanFire())
		{
			// Attack takes priority over arrival, so a unit in range of a Transform target fires
			// even if it has not reached its move point.
			entity.ChangeState(SquadMemberAI.States.Attack);
			return;
		}

		// Остановились если пришли
		if (IsArrived())
		{
			// Arriving at a player-ordered position waits for orders; arriving anywhere else
			// re-plans.
			if (squad2.userTarget != null && squad2.userTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position)
			{
				entity.ChangeState(SquadMemberAI.States.WaitForOrders);
			}
			else
			{
				entity.ChangeState(SquadMemberAI.States.FindPath);
			}
			return;
		}

		// When FollowCommand is not due or fails, the stuck check still runs in the same frame.
		if (_nextPathUpdate < Time.time && FollowCommand()) {
			return;
		}

		if (UnitReborn())
		{
			return;
		}
	}

	private bool WeaponCanFire()
	{
		if (!entity.IsInAttackRange())
		{
			return false;
		}

		Squad squad = entity.GetSquad();
		Squad.TargetObjective currentTarget = squad.GetTarget();
		if (currentTarget != null)
		{
			if (currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
			{
				return true;
			}
		}
		return false;
	}

	private bool IsArrived()
	{
		if (!entity.NearTarget(targetPos, 1.0f))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Иногда бывает так, что агент застревает в текущей точке, причем if (!nav.hasPath) не срабатывает.
	/// Чтобы такое исправить используем данный метод.
	/// </summary>
	bool UnitReborn() {
		NavMeshAgent nav = entity.GetNavAgent();
		if (!nav)  return false;
		// The stuck test runs at most once per second and compares flat (2D) positions between
		// checks; moving more than 0.02 units in that time, or having zero agent speed, counts as
		// not stuck.
		if (Time.time - _lastCheckTime < 1.0f) {
			return false;
		}

		Vector3 currentPos = entity.cachedTransform.position;
		float distFromLastCheck = ToolKit.Distance2D(entity.cachedTransform.position, _lastCheckPosition);
		_lastCheckPosition = currentPos;
		_lastCheckTime = Time.time;

		if (nav.speed == 0f) {
			// if we stopped, we cant be stuck
			return false;
		}

		if (distFromLastCheck > 0.02f) {
			return false;
		}

		// we're staying on the place where no movement is
		Building possibleBuilding = null;
		float maxDistToObstacle = float.MaxValue;
		float flatDistanceToBuilding = 0f;
		Vector3 steering = nav.steeringTarget - currentPos;
		// Buildings are searched within the distance to the agent's next steering corner, but
		// never less than 2 units: a corner 3.5 away gives 3.5, one 1.2 away gives 2.
		float rangeForJumping = Mathf.Max(2f, steering.magnitude);

		List<Building> buildings;

		// Buildings
		if (Building.GetBuildingsInRange(out buildings, currentPos, rangeForJumping)) {
			for (int i = 0; i < buildings.Count; i++) {
				Building currentBuilding = buildings[i];

				// only attackeable buldings might cause changes
				if (!currentBuilding.Attackable(false)){
					continue;
				}

				// skip destroyed buildings
				if (currentBuilding.Destroyed){
					continue;
				}

				Vector3 flatDirectionToBuilding = VectorExtensions.NormalizeXZ(
					currentBuilding.cachedTransform.position - currentPos, ref flatDistanceToBuilding);
				// Keeps the nearest attackable, undestroyed building whose flat direction is not
				// behind the unit's facing (dot product of at least 0).
				if (flatDistanceToBuilding < maxDistToObstacle) {
					// check if we're looking at the building
					float dotA = Vector3.Dot(entity.cachedTransform.forward, flatDirectionToBuilding);
					// object is behind, skip it.
					if (dotA < 0f) {
						continue;
					}

					possibleBuilding = currentBuilding;
					maxDistToObstacle = flatDistanceToBuilding;
				}
			}
		}
		
		if (possibleBuilding != null) {
			Squad squad = entity.GetSquad();

			// A blocking building becomes the squad's override target only when none is set, so an
			// existing override is not replaced.
			if (squad && squad.overrideTarget == null) {
				squad.SetOverrideTarget(possibleBuilding.cachedGameObject);
			}

			entity.ChangeState(SquadMemberAI.States.FindPath); 

			return true;
		}

		NavMeshHit hit;
		// With no building to blame, the agent is warped onto the nearest navmesh point within 20
		// units if it sits more than 0.01 units off; otherwise it re-plans. Every path past the
		// movement check returns true.
		if (NavMesh.SamplePosition(currentPos, out hit, 20f, BaseSoldierAI.m_NavMeshLayer)) {
			float distFromHit = ToolKit.Distance2D(hit.position, currentPos);
			if(distFromHit > 0.01f) {
				nav.Warp(hit.position);
				return true;
			}
		}

		entity.ChangeState(SquadMemberAI.States.FindPath);
		return true;
	}

	public override void Exit()
	{
		// Undoes the obstacle-avoidance change made in Enter.
		if (entity) {
			entity.ResetObstacleAvoidance();
		}
	}
}
