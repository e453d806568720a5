/*
 * Drives two tween animations for a tutorial consumable, and each sets a public completion flag
 * that the caller can poll. StartAppear scales the model from zero to full size, then enables the
 * sparkles. StartMovement flies the object to a target while shrinking it. Both coroutines share
 * the timer field.
 */
using UnityEngine;
using System.Collections;

public class ConsumableTutorial : MonoBehaviour
{
	public GameObject sparkles;
	public GameObject model;
	public bool appearComplete = false;
	public bool moveComplete = false;

	Transform moveTarget;
	Vector3 objectStartposition;

	float timer;

	#region AppearAnimation

	public void StartAppear()
	{
		appearComplete = false;
		StartCoroutine(AppearAnimation());

		if (sparkles)
		{
			sparkles.SetActive(false);
		}
	}

	IEnumerator AppearAnimation()
	{
		timer = 0f;
		while (timer < 1f)
		{
			// The speed factor of 3 makes the scale-up last about a third of a second.
			timer += Time.deltaTime * 3;
			model.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, timer);
			yield return null;
		}
		model.transform.localScale = Vector3.one;
		appearComplete = true;
		if (sparkles)
		{
			sparkles.SetActive(true);
		}
	}

	#endregion AppearAnimation

	#region MoveAnimation
	public void StartMovement(Transform target)
	{
		objectStartposition = transform.position;
		moveTarget = target;
		moveComplete = false;
		StartCoroutine(MoveAnimation());

		if (sparkles)
		{
			sparkles.SetActive(false);
		}
	}

	IEnumerator MoveAnimation()
	{
		yield return new WaitForSeconds(0.15f);
		timer = 0f;

		float maxtime = 1f;
		while (timer < maxtime)
		{
			timer += Time.deltaTime * 3;
			// The sine curve eases out, so the object starts fast and slows near the target. The
			// target's position is read again each frame.
			transform.position = Vector3.Lerp(objectStartposition, moveTarget.position, Mathf.Sin(timer / maxtime * Mathf.PI * 0.5f));
			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, timer);
			yield return null;
		}
		moveComplete = true;
		// Snaps onto the target. An overshooting timer, such as 1.05, gives sin(0.525π) ≈ 0.997,
		// which stops just short.
		transform.position = moveTarget.position;
	}
	#endregion MoveAnimation
}
