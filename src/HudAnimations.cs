/*
 * Keeps the Animator enabled only while an animation plays: each play starts a watcher that
 * disables it once layer 0 is back in the IdleAnim state.
 */
using System.Collections;
using UnityEngine;

public class HudAnimations : MonoBehaviour
{
	private Animator animator;

	public string IdleAnim;

	/// <summary>
	/// Stops a second watcher from starting while one is already waiting.
	/// </summary>
	private bool CorIsRunning;

	public HudAnimations()
	{
	}

	private void OnDestroy()
	{
		ToolKit.ClearAnimations(base.gameObject);
	}

	public void PlayAnimation(string animationName)
	{
		if (!this.animator)
		{
			return;
		}
		this.animator.enabled = true;
		this.animator.Play(animationName);
		base.StartCoroutine(this.WhileAnimating());
	}

	private IEnumerator WhileAnimating()
	{
		if (this.CorIsRunning)
		{
			yield break;
		}
		this.CorIsRunning = true;
		yield return new WaitForSeconds(1f);
		while (!this.animator.GetCurrentAnimatorStateInfo(0).IsName(this.IdleAnim))
		{
			yield return null;
		}
		this.animator.enabled = false;
		this.CorIsRunning = false;
	}

	private void Start()
	{
		// Adds an Animator when none exists, so PlayAnimation's null check only fails before Start
		// runs.
		this.animator = base.gameObject.GetComponent<Animator>() ?? base.gameObject.AddComponent<Animator>();
		base.StartCoroutine(this.WhileAnimating());
	}
}
