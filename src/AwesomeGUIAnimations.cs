using UnityEngine;

/// <summary>
/// Pops a panel open by scaling it up from almost nothing when it is enabled, and shrinks it away
/// when it closes. Removing the component keeps the panel as it is.
/// </summary>
public class AwesomeGUIAnimations : MonoBehaviour
{
	private const float HiddenScale = 0.01f;

	public float openDuration = 0.2f;

	private Vector3 fullScale = Vector3.one;

	private bool closing;

	private void Awake()
	{
		fullScale = transform.localScale;
	}

	private void OnEnable()
	{
		if (closing)
		{
			return;
		}
		transform.localScale = fullScale * HiddenScale;
		TweenScale.Begin(gameObject, openDuration, fullScale);
	}

	/// <summary>
	/// Shrinks the panel over duration seconds and destroys it at the end.
	/// </summary>
	public void PlayCloseAnimation(float duration)
	{
		if (closing)
		{
			return;
		}
		closing = true;
		TweenScale.Begin(gameObject, duration, fullScale * HiddenScale);
		Destroy(gameObject, duration);
	}
}
