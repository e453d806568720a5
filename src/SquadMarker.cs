/*
 * Keeps a shared list of enabled markers that each pin a UI sprite to a squad's screen position. A
 * per-frame call to UpdateInstances sorts the list by the screen depth each marker stored on its
 * last update, then updates them in that order. Each marker clamps itself to the screen edge,
 * turns to point at an off-screen squad, and steps upward past markers already placed this frame.
 * It also takes the squad's colour and an opacity based on whether the squad is selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SquadMarker : MonoBehaviour
{
	public static List<SquadMarker> AllInstances
	{
		get
		{
			if (SquadMarker.allInstances == null)
			{
				SquadMarker.allInstances = new List<SquadMarker>();
			}
			return SquadMarker.allInstances;
		}
	}

	/// <summary>
	/// Registering twice is ignored, so a marker appears at most once in the list.
	/// </summary>
	protected static void AddInstance(SquadMarker a)
	{
		if (SquadMarker.allInstances == null)
		{
			SquadMarker.allInstances = new List<SquadMarker>();
		}
		if (SquadMarker.allInstances.Contains(a))
		{
			return;
		}
		SquadMarker.allInstances.Add(a);
	}

	protected static void RemoveInstance(SquadMarker a)
	{
		if (a == null)
		{
			return;
		}
		if (SquadMarker.allInstances == null)
		{
			return;
		}
		if (!SquadMarker.allInstances.Contains(a))
		{
			return;
		}
		SquadMarker.allInstances.Remove(a);
	}

	/// <summary>
	/// Ascending order, so the smallest stored depth is updated first. The values come from the
	/// previous update, because UpdateInstance refreshes them only after sorting.
	/// </summary>
	public static int SortByDistance(SquadMarker a, SquadMarker b)
	{
		return a.m_distFromCamera.CompareTo(b.m_distFromCamera);
	}

	public static void SortInstances()
	{
		if (SquadMarker.allInstances == null)
		{
			return;
		}
		SquadMarker.allInstances.Sort(new Comparison<SquadMarker>(SquadMarker.SortByDistance));
	}

	public static void UpdateInstances()
	{
		if (SquadMarker.allInstances == null)
		{
			return;
		}
		// Order matters: DoesIntersectHigherMarkers only looks at markers already updated this
		// frame, so earlier markers keep their place and later ones move.
		SquadMarker.SortInstances();
		for (int i = 0; i < SquadMarker.allInstances.Count; i++)
		{
			SquadMarker squadMarker = SquadMarker.allInstances[i];
			if (squadMarker)
			{
				squadMarker.UpdateInstance();
			}
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (!this.m_cachedtransform)
			{
				this.m_cachedtransform = base.transform;
			}
			return this.m_cachedtransform;
		}
	}

	public void Start()
	{
		// Fills any reference not set in the inspector from this object or its children.
		if (this.sprite == null)
		{
			this.sprite = base.GetComponentInChildren<UISprite>();
		}
		if (this.widget == null)
		{
			this.widget = base.GetComponent<UIWidget>();
		}
		if (this.uiCollider == null)
		{
			this.uiCollider = base.GetComponent<Collider>();
		}
	}

	public void OnEnable()
	{
		SquadMarker.AddInstance(this);
	}

	public void OnDisable()
	{
		SquadMarker.RemoveInstance(this);
	}

	public void UpdateInstance()
	{
		if (this.squad == null || this.sprite == null || this.widget == null)
		{
			return;
		}
		// The return flag is true when the position had to be clamped to the screen edge. The z of
		// the result is kept as the sort key and then zeroed for the 2D layout.
		bool positionOnScreenClamped = ToolKit.GetPositionOnScreenClamped(this.squad.SquadPosition + this.offset, ref this.posOnScreen, this.edgeClampOffset);
		this.m_distFromCamera = this.posOnScreen.z;
		this.posOnScreen.z = 0f;
		this.cachedTransform.localPosition = this.posOnScreen;
		if (positionOnScreenClamped)
		{
			Vector3 positionOnScreen = ToolKit.GetPositionOnScreen(this.squad.SquadPosition);
			positionOnScreen.z = 0f;
			// The turn grows with how far the clamp moved the marker: 50 units gives t = 0.5, and
			// 100 or more gives the full look rotation from the screen centre toward the squad.
			float t = Mathf.Clamp01((positionOnScreen - this.posOnScreen).magnitude * 0.01f);
			Quaternion rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.LookRotation(positionOnScreen - ToolKit.CenterOfScreen(), Vector3.forward), t);
			// Zeroing x and y leaves only the z part of the turn.
			rotation.x = 0f;
			rotation.y = 0f;
			this.widget.cachedTransform.rotation = rotation;
		}
		else
		{
			this.widget.cachedTransform.rotation = Quaternion.identity;
		}
		if (this.angleOffset != 0f)
		{
			this.widget.cachedTransform.Rotate(new Vector3(0f, 0f, this.angleOffset));
		}
		if (!positionOnScreenClamped)
		{
			// Only for on-screen markers: moves up 10 units per step while overlapping, for at
			// most 15 steps (150 units).
			for (int i = 0; i < 0xf; i++)
			{
				if (!this.DoesIntersectHigherMarkers())
				{
					break;
				}
				this.posOnScreen.y += 10f;
				this.cachedTransform.localPosition = this.posOnScreen;
			}
		}
		if (this.sprite.color != this.squad.SquadColor)
		{
			this.sprite.color = this.squad.SquadColor;
		}
		// Selected squads are drawn at full opacity and the rest at half.
		float num = (!SquadManager.Instance.IsSelected(this.squad)) ? 0.5f : 1f;
		if (this.widget.alpha != num)
		{
			this.widget.alpha = num;
		}
		// Marks this marker as placed this frame, so markers updated after it will avoid it.
		this.updateFrame = Time.frameCount;
	}

	private bool DoesIntersectHigherMarkers()
	{
		if (!this.uiCollider)
		{
			return false;
		}
		for (int i = 0; i < SquadMarker.allInstances.Count; i++)
		{
			SquadMarker squadMarker = SquadMarker.allInstances[i];
			if (!squadMarker)
			{
				continue;
			}
			if (squadMarker == this)
			{
				continue;
			}
			if (squadMarker.updateFrame != Time.frameCount)
			{
				continue;
			}
			if (!squadMarker.uiCollider)
			{
				continue;
			}
			// Skips markers whose centre is higher than this one, so only markers at or below it
			// can push it up.
			if (this.uiCollider.bounds.center.y < squadMarker.uiCollider.bounds.center.y)
			{
				continue;
			}
			if (this.uiCollider.bounds.Intersects(squadMarker.uiCollider.bounds))
			{
				return true;
			}
		}
		return false;
	}

	private void OnClick()
	{
		if (this.squad)
		{
			SquadManager.Instance.SelectSquad(this.squad, true);
		}
	}

	protected static List<SquadMarker> allInstances;

	[NonSerialized]
	public Squad squad;

	public UISprite sprite;

	public UIWidget widget;

	[NonSerialized]
	public Collider uiCollider;

	private Transform m_cachedtransform;

	public float angleOffset = 90f;

	public Vector3 offset = new Vector3(0f, 2f, 0f);

	public Vector4 edgeClampOffset = new Vector4(0f, 0f, 0f, -50f);

	[NonSerialized]
	public Vector3 posOnScreen;

	[NonSerialized]
	private float m_distFromCamera;

	[NonSerialized]
	public int updateFrame = -1;
}
