/*
 * Adds a scale pulse to the parent object. Start puts a new TweenScale on the parent that copies
 * the tween's curve and style and scales its target by the parent's starting scale. OnDestroy
 * removes that copy and restores the saved scale.
 */
using UnityEngine;

public class TutorialHLTweenPump : MonoBehaviour 
{
	public TweenScale tween;
	private TweenScale clone;
	private Vector3 originalScale = Vector3.one;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		if( tween != null && transform.parent != null ) 
		{
			originalScale = transform.parent.localScale;
			clone = transform.parent.gameObject.AddComponent<TweenScale>();
			clone.animationCurve = tween.animationCurve;
			// Example: a parent scale of 2 and a tween.to.x of 1.2 give a clone.to.x of 2.4, so
			// the pulse follows the parent's own size.
			clone.to.x = tween.to.x * originalScale.x;
			clone.to.y = tween.to.y * originalScale.y;
			clone.to.z = tween.to.z * originalScale.z;
			clone.from = originalScale;
			clone.style = tween.style;
			clone.enabled = true;
		}
	}
	
	/// <summary>
	/// on destroy this instance
	/// </summary>
	void OnDestroy()
	{
		if( clone )
		{
			Destroy( clone );
			clone = null;
			
			if( transform.parent )
			{
				// Without this reset, the parent could be left at whatever scale the pulse had
				// reached.
				transform.parent.localScale = originalScale;
			}
		}
	}
}
