/*
 * Sends the object out to a random point burstRadius from its local position in the XY plane, then
 * tweens it toward retPos and destroys it.
 */
using System;
using System.Collections;
using UnityEngine;

public class HomingSkulls : MonoBehaviour
{
	private Vector3 retPosition = Vector3.zero;

	public HomingSkulls()
	{
	}

	public void Burst(float burstRadius, Vector3 retPos)
	{
		this.retPosition = retPos;
		Vector3 vector3 = base.transform.transform.localPosition;
		// Random direction scaled to the radius: a sample of (0.3, -0.4) normalizes to (0.6,
		// -0.8).
		Vector3 vector31 = vector3 + (new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f).normalized * burstRadius);
		base.StartCoroutine(this.TweenBurst(vector31));
	}

	private IEnumerator TweenBurst(Vector3 burstPos)
	{
		TweenPosition tweenPosition = TweenPosition.Begin(base.gameObject, 0.5f, burstPos);
		tweenPosition.method = UITweener.Method.EaseOut;
		yield return new WaitForSeconds(0.45f);
		TweenPosition.Begin(base.gameObject, 0.5f, this.retPosition).method = UITweener.Method.EaseIn;
		yield return new WaitForSeconds(0.45f);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
