/*
 * Scene object placed at a tracked transform's position that can be rotated or orbited around a
 * point on its own. It reports how far it is from that transform's current position. Use Create,
 * because Init sets the tracked transform that isNear, distance and IsCloserThan read.
 */
using UnityEngine;

public class RallyPoint : MonoBehaviour
{
	private Transform _trans;

	/// <summary>
	/// Holds a squared distance. Init replaces this default.
	/// </summary>
	private float _sqMinMoveDist = 5f;

	public bool isNear => (base.transform.position - _trans.position).sqrMagnitude < _sqMinMoveDist;

	public float distance => Vector3.Distance(base.transform.position, _trans.position);

	public static RallyPoint Create(Transform trans, float distance)
	{
		RallyPoint rallyPoint = new GameObject("RallyPoint(" + trans.gameObject.name + ")").AddComponent(typeof(RallyPoint)) as RallyPoint;
		rallyPoint.Init(trans, distance);
		return rallyPoint;
	}

	private void Init(Transform trans, float distance)
	{
		_trans = trans;
		// The value is squared so isNear can compare against sqrMagnitude without a square root.
		// For example, a distance of 3 stores 9.
		_sqMinMoveDist = distance * distance;
		base.transform.position = trans.position;
	}

	public void RotateAround(Vector3 position, float angle)
	{
		base.transform.RotateAround(position, Vector3.up, angle);
	}

	public void Rotate(Vector3 angles)
	{
		base.transform.Rotate(angles, Space.Self);
	}

	public void Inverse()
	{
		// Turns 180 degrees about the point's local up axis, so it faces the opposite way.
		Rotate(Vector3.up * 180f);
	}

	public void Destroy()
	{
		Object.Destroy(base.gameObject);
	}

	public bool IsCloserThan(Vector3 pos, float distance)
	{
		return Utils.IsDistanceLow(_trans.position, pos, distance);
	}
}
