/*
 * Inventory item that places gift sign buildings: activating it waits for one touch, requests a
 * GIFT_SIGN at the hit point, takes one from the stored sign count and opens the new sign's panel.
 */
using UnityEngine;

public class MessageSignItem : Item {
	protected override void Awake()
	{
		// Negative stored counts are shown as zero.
		m_Amount = Mathf.Max (0, GameManager.Instance.GetGiftSignAmount());
		base.Awake ();
	}

	public override void OnActivate()
	{
		if (TouchManager.Instance != null && !IsActive)
		{
			StartPlacing();
		}
		base.OnActivate ();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		if(IsActive)
		{
			StopPlacing();
		}
	}

	private void StartPlacing()
	{
		IsActive = true;
		// Subscribes to the static press event; StopPlacing or OnDestroy must remove it again.
		TouchManager.onPress += OnTouch;
	}

	private void StopPlacing()
	{
		IsActive = false;
		TouchManager.onPress -= OnTouch;
	}
	
	private void OnTouch(GameObject hit)
	{
		Vector3 point = TouchManager.Instance.HitPoint;

		Vector3 loc = point;
		Quaternion rot = Quaternion.identity;
		Vector3 scale = Vector3.one;

		// Location, rotation and scale go by ref, so the manager may adjust them.
		var obj = BuildingManager.Instance.RequestBuilding(eBuildingType.GIFT_SIGN, ref loc, ref rot, ref scale) as GameObject;
		if(obj != null)
		{
			EventManager.Instance.AddEvent(PirateEventCreator.SignSet());
			GameManager.Instance.SetGiftSignAmount(GameManager.Instance.GetGiftSignAmount() - 1);
			m_Amount = Mathf.Max (0, GameManager.Instance.GetGiftSignAmount());

			var sign = obj.GetComponent<BuildingGiftSign>();
			if(sign != null)
			{
				// Links the sign back to this item so a cancelled sign can update this item's
				// amount.
				sign.m_Item = this;
				sign.OpenBuildingPanel();
			}
		}

		// Placement ends after a single touch, even when the request fails.
		StopPlacing ();
		
		SetSelected(false);
	}
}
