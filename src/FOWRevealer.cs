/*
 * Connects a scene object to one fog revealer. It registers the revealer on Awake and queues its
 * deletion on OnDestroy. While active it pushes the object's position and radii once, and it
 * deactivates the revealer and drops its stencil when inactive.
 */
using UnityEngine;

public class FOWRevealer : MonoBehaviour
{
	private bool mActive;

	public Vector2 range = new Vector2(2f, 30f);

	public bool DefaultActive;

	private Vector3 mPosZ1Y0 = Vector3.zero;

	private bool LocalUpdated;

	private FOWGenerator.Revealer mRev;

	public bool isActive
	{
		get
		{
			return mActive;
		}
		set
		{
			mActive = value;
			// Any change, even to the same value, asks the generator for a rebuild.
			FOWGenerator.ForceUpdate();
		}
	}

	private void Awake()
	{
		mRev = FOWGenerator.CreateRevealer();
	}

	private void OnDisable()
	{
		mRev.isActive = false;
		LocalUpdated = false;
	}

	private void OnDestroy()
	{
		FOWGenerator.DeleteRevealer(mRev);
		mRev = null;
	}

	private void Start()
	{
		mPosZ1Y0 = base.transform.localPosition;
		float x = mPosZ1Y0.x;
		// Needs FOWGenerator.instance to be set, so the generator's Awake must have run. The local
		// X and Y are shifted by half the world size.
		mPosZ1Y0.x = x + (float)FOWGenerator.instance.worldSize * 0.5f;
		float y = mPosZ1Y0.y;
		mPosZ1Y0.y = y + (float)FOWGenerator.instance.worldSize * 0.5f;
	}

	[ContextMenu("Refresh")]
	private void RefreshBuffer()
	{
		LocalUpdated = false;
		if (mRev != null)
		{
			mRev.cachedBuffer = null;
		}
	}

	private void LateUpdate()
	{
		if (mRev == null)
		{
			return;
		}
		if (isActive || DefaultActive)
		{
			// The position and radii are copied only once per activation. Later movement is
			// ignored until something resets LocalUpdated.
			if (!LocalUpdated)
			{
				mRev.pos = mPosZ1Y0;
				// Swaps Y and Z, so the shifted local Y becomes the world Z that Cache reads.
				float z = mRev.pos.z;
				mRev.pos.z = mRev.pos.y;
				mRev.pos.y = z;
				mRev.inner = range.x;
				mRev.outer = range.y;
				mRev.isActive = true;
				LocalUpdated = true;
			}
		}
		else
		{
			mRev.isActive = false;
			// Clearing the stencil makes Cache recompute it from the current position when the
			// revealer is reactivated.
			mRev.cachedBuffer = null;
			LocalUpdated = false;
		}
	}
}
