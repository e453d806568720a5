/*
 * Draws a pulsing reticle around a building by placing corner objects at the corners of the
 * building's BoxCollider. Awake gathers the corners and gives them one shared material, so
 * SetColor tints them all at once. UpdateCorners runs at Start and on each SetTargetBuilding call
 * with a non-null building. It sets the local corner positions and moves the reticle root onto the
 * collider's centre. Update then varies the corner scale every frame.
 */
using UnityEngine;
using System.Collections.Generic;
/** Controlls a reticle around the attack target building */
public class AttackTargetReticle: MonoBehaviour
{
	public Building TargetBuilding;
	/// <summary>
	/// Base corner scale, which is also reapplied each time the corners are realigned.
	/// </summary>
	public Vector3 Scale = new Vector3(30, 30, 30);

	public List<Transform> Corners;
	public Material sharedMaterial;

	/** Returns the cached transform, looking it up on first use */
	public Transform cachedTransform
	{
		get 
		{ 
			if (mTrans == null) 
				mTrans = transform; 
			return mTrans;	
		}
	}

	protected Transform mTrans;

	void Awake()
	{
		// Used only when no corners are assigned in the inspector; takes every direct child whose
		// name contains "Attack_target_corner", in child order.
		if (Corners == null || Corners.Count == 0)
		{
			// Setup corners automatically
			Corners = new List<Transform>(4);
			
			for (int i = 0; i < cachedTransform.childCount; ++i)
			{
				var child = cachedTransform.GetChild(i);
				if (!child.name.Contains("Attack_target_corner"))
					continue;
				Corners.Add(child);
			}
		}

		for (int i = 0; i < Corners.Count; ++i)
		{
			if (Corners[i] == null)
				continue;
			var go = Corners[i].gameObject;
			if (go == null)
				continue;
			var cornerRenderer = go.GetComponent<Renderer>();
			if (cornerRenderer == null)
				continue;
			if (sharedMaterial == null)
				sharedMaterial = cornerRenderer.material;
			cornerRenderer.material = sharedMaterial;
		}
	}

	void Start()
	{
		UpdateCorners();
	}

	/** Set the target building  */
	public void SetTargetBuilding(Building target)
	{
		TargetBuilding = target;
		if (TargetBuilding != null)
		{
			UpdateCorners();
		}
	}

	/** Set the reticle color */
	public void SetColor(Color color)
	{
		if (sharedMaterial == null)
			return;
		sharedMaterial.color = color;
	}

	void Update()
	{
		// Pulse the corner scale
		for (int i = 0; i < Corners.Count; ++i)
		{
			var trans = Corners[i];
			// The sine adds between -10 and 10 to each axis, so with the default Scale of 30 the
			// corners pulse between 20 and 40, about every 1.26 seconds.
			var size = Mathf.Sin(Time.time * 5) * 10;
			trans.localScale = Scale + new Vector3(size, size, size);
		}
	}

	/** Align corners with the target building limits */
	public void UpdateCorners()
	{
		if (TargetBuilding == null)
			return;

		var trigger = TargetBuilding.cachedCollider as BoxCollider;
		if (trigger == null)
			return;

		// A collider size of (4, 2, 6) gives half extents (2, 1, 3), so the first corner lands at
		// (2, 1, -3).
		var halfWidth = trigger.size.x*0.5f;
		var halfHeight = trigger.size.y*0.5f;
		var halfDepth = trigger.size.z*0.5f;

		var corners = new [] {
			new Vector3(halfWidth, halfHeight, -halfDepth), // NE 
			new Vector3(-halfWidth, halfHeight, -halfDepth), // NW
			new Vector3(halfWidth, halfHeight, halfDepth), // SE
			new Vector3(-halfWidth, halfHeight, halfDepth), // SW
			new Vector3(halfWidth, -halfHeight, -halfDepth), // NE 
			new Vector3(-halfWidth, -halfHeight, -halfDepth), // NW
			new Vector3(halfWidth, -halfHeight, halfDepth), // SE
			new Vector3(-halfWidth, -halfHeight, halfDepth), // SW
		};

		// Corner i takes the i-th entry of the eight positions, so list order decides which corner
		// goes where.
		for (int i = 0; i < Corners.Count; ++i)
		{
			var trans = Corners[i];
			trans.localPosition = corners[i];
			trans.localScale = Scale;
		}

		// The collider centre is added to the building's world position as is, without the
		// building's rotation or scale.
		cachedTransform.position = TargetBuilding.cachedTransform.position + trigger.center; // Align with target
	}
}
