using UnityEngine;

/// <summary>
/// The hand that GUIManager.AddTutorialHint puts on the object a hint points at. On a UI element it
/// sits under the element; on a world object it stays under the UI anchor and follows the object's
/// screen position. It shows the tap or the drag gesture of its style, and goes away with its
/// object.
/// </summary>
public class TutorialHint : MonoBehaviour
{
	public GameObject ToHighlight;

	public bool isGUIElement;

	public TutorialsManager.HintStyle style;

	public GameObject tapGesture;

	public GameObject dragGesture;

	/// <summary>
	/// The offset GUIManager gave the hint above its object.
	/// </summary>
	private Vector3 offset;

	private void Start()
	{
		offset = transform.localPosition;
		NGUITools.SetActive(tapGesture, style != TutorialsManager.HintStyle.DRAG);
		NGUITools.SetActive(dragGesture, style == TutorialsManager.HintStyle.DRAG);
		Follow();
	}

	private void LateUpdate()
	{
		if (ToHighlight == null || !ToHighlight.activeInHierarchy)
		{
			if (GUIManager.Instance != null)
			{
				GUIManager.Instance.RemoveTutorialHintKeyFor(gameObject);
			}
			Destroy(gameObject);
			return;
		}
		Follow();
	}

	private void Follow()
	{
		if (isGUIElement || ToHighlight == null)
		{
			return;
		}
		Vector3 onScreen = ToolKit.GetPositionOnScreen(ToHighlight.transform.position);
		onScreen.z = 0f;
		transform.localPosition = onScreen + offset;
	}
}
