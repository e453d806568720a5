/*
 * Base component for talent effects. Subclasses override ActualAction, and IsLeaderValid checks
 * that leaderObject still carries a squad member that is the leader.
 */
using UnityEngine;

public class TalentEffectBase : MonoBehaviour
{
	private Transform _cachedTransform;

	private GameObject _cachedGameObject;

	internal GameObject leaderObject;

	internal SquadMemberAI leaderSquadMember;

	public Transform cachedTransform
	{
		get
		{
			// Unity's overloaded bool test also treats a destroyed component as missing, so the
			// reference is fetched again.
			if (!_cachedTransform)
			{
				_cachedTransform = base.transform;
			}
			return _cachedTransform;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (!_cachedGameObject)
			{
				_cachedGameObject = base.gameObject;
			}
			return _cachedGameObject;
		}
	}

	public virtual void ActualAction(GameObject unit, Vector3 hitPos, LeaderTalentValues talentValues)
	{
	}

	internal bool IsLeaderValid()
	{
		// The squad member is looked up again on every call, so a changed leaderObject is picked
		// up. A missing component is logged as an error, while a member that is no longer leader
		// just returns false without logging.
		leaderSquadMember = ((!(leaderObject != null)) ? null : leaderObject.GetComponent<SquadMemberAI>());
		if (leaderSquadMember == null)
		{
			Debug.LogError("Was unable to find SquadAI on leader");
			return false;
		}
		if (!leaderSquadMember.IsLeader())
		{
			return false;
		}
		return true;
	}
}
