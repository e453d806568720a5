// Stands in for NGUI's SpringPanel: springs a scroll view's panel to a target local position (the
// clip offset following), on the unscaled clock; calls onFinished when it gets there.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished ();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update ()
	{
		Transform trans = transform;
		float delta = RealTime.deltaTime;
		Vector3 before = trans.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, delta);
		bool finished = false;
		if ((target - after).sqrMagnitude < 0.01f)
		{
			after = target;
			enabled = false;
			finished = true;
		}
		trans.localPosition = after;

		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector3 offset = after - before;
			Vector2 cr = panel.clipOffset;
			cr.x -= offset.x;
			cr.y -= offset.y;
			panel.clipOffset = cr;
		}

		if (finished && onFinished != null) onFinished();
	}

	/// <summary>Springs go's panel to pos; the returned spring's onFinished is cleared.</summary>
	static public SpringPanel Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
