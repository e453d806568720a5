/*
 * Shows a short particle effect and plays a sound at this object whenever UnitManager reports that
 * a consumable brew or upgrade has finished. It listens only while the component is enabled.
 */
using System;
using UnityEngine;

public class AlchemistBrewEffect : MonoBehaviour
{
	// Methods
    private void OnEnable ()
    {
        UnitManager.onConsumableBrewFinished += OnConsumableFinished;
        UnitManager.onConsumableUpgradeFinished += OnConsumableFinished;
    }

	private void OnDisable ()
	{
		UnitManager.onConsumableBrewFinished -= new Action<ConsumableQueueItem>(this.OnConsumableFinished);
		UnitManager.onConsumableUpgradeFinished -= new Action<ConsumableQueueItem>(this.OnConsumableFinished);
		// Cancels the pending RemoveEffect and removes the effect at once, so nothing stays behind
		// while the component is disabled.
		base.CancelInvoke ();
		this.RemoveEffect ();
		return;
	}

	/// <summary>
	/// A new finish replaces any effect still showing. The prefab is loaded on first use, and
	/// RemoveEffect is scheduled by name 2 seconds later.
	/// </summary>
	private void OnConsumableFinished (ConsumableQueueItem a)
	{
		if (this.effectInstance) {
			UnityEngine.Object.Destroy (this.effectInstance);
		}
		if (this.effectPrefab == null) {
			this.effectPrefab = ResourceManager.Load ("Particles/ConsumableFinishedParticle");
		}
		if (this.effectPrefab && base.transform) {
			this.effectInstance = Instantiate (this.effectPrefab) as GameObject;
			if (this.effectInstance) {
				this.effectInstance.transform.position = base.transform.position;
				this.effectInstance.transform.localScale = Vector3.one;
				AudioManager.sharedInstance.PlaySound ("SFX/consumable_finished", SoundInterruptType.DontInterrupt, false);
				base.Invoke ("RemoveEffect", 2f);
			}
		}
		return;
	}

	private void RemoveEffect ()
	{
		if (this.effectInstance) {
			UnityEngine.Object.Destroy (this.effectInstance);
		}
		return;
	}

	// Fields
	private UnityEngine.Object effectPrefab;
	private GameObject effectInstance;
}
