using UnityEngine;

/// <summary>
/// Helper object of BuildingManager that drags the buildings being moved: a touch that starts on
/// one of them makes it follow the ground point under the finger, at the offset where it was
/// grabbed, until the touch ends. The camera stays still meanwhile.
/// </summary>
public class BuildingMoved : MonoBehaviour
{
	private Building heldBuilding;
	private Vector3 grabOffset;
	private bool wasPressed;

	private void Update()
	{
		BuildingManager manager = BuildingManager.Instance;
		TouchManager touch = TouchManager.Instance;
		if (manager == null || touch == null || !manager.IsBuildingBeingMoved())
		{
			heldBuilding = null;
			wasPressed = false;
			return;
		}

		bool pressed = touch.IsPressed && !touch.TouchOnGUI;
		if (pressed && !wasPressed)
		{
			heldBuilding = null;
			Building touched = (touch.hitObject != null) ? touch.hitObject.GetComponentInParent<Building>() : null;
			if (touched != null && manager.IsBuildingBeingMoved(touched))
			{
				heldBuilding = touched;
				grabOffset = heldBuilding.cachedTransform.position - touch.HitPointOnHeld;
				grabOffset.y = 0f;
			}
		}
		wasPressed = pressed;

		if (!pressed || heldBuilding == null)
		{
			heldBuilding = null;
			return;
		}

		manager.isBuildingHeld = true;
		Vector3 target = touch.HitPointOnHeld + grabOffset;
		if (ToolKit.SqrDistance2D(target, heldBuilding.position) >= 0.25f)
		{
			heldBuilding.MoveTo(target, true, true, false);
		}
	}
}
