/*
 * A scene object the player can tap. Each tap can play a particle effect and a sound, bump a
 * mission stat, and respawn the animal, while a wake-up timestamp decides whether it is sleeping.
 * Subclasses supply Respawn and read Sleeping or WakeFromSleep to act on that timer.
 */
using UnityEngine;

public class TappableAnimal : TouchableObject
{
	[Tooltip("Particle effect when clicked.")]
	public GameObject PoofParticle;

	[Tooltip("Sound effect when clicked.")]
	public string PoofSound;

	[Tooltip("Particle effect when spawned.")]
	public GameObject AppearParticle;

	[Tooltip("What stat to increase when clicked. Choose NONE if you don't want to increase anything.")]
	public MissionManager.StatsTypes StatType;

	[Tooltip("Sleep time.\nHow long the animal sleeps when it's tapped")]
	public float SleepTime = 10f;

	protected float wakeupTime;

	public bool Sleeping
	{
		get
		{
			// The animal stays asleep until Time.time passes wakeupTime. For example, with
			// wakeupTime at 40 and Time.time at 35, Sleeping is true.
			bool result = wakeupTime > Time.time;
			return result;
		}
	}

	public override void Start()
	{
		base.Start();
		Respawn();
		// Adds a random 0 to 30 seconds on top of whatever Respawn set, so animals placed together
		// do not all wake at the same moment.
		wakeupTime += UnityEngine.Random.Range(0f, 30f);
	}

	public override void OnPress()
	{
		PirateEventCreator.SendNextStepEvent(base.gameObject.name + " tapped");
		if ((bool)PoofParticle)
		{
			ObjectPoolManager.CreatePooledParticle(PoofParticle, cachedTransform.position, cachedTransform.rotation, 1f);
		}
		if (!string.IsNullOrEmpty(PoofSound))
		{
			AudioManager.sharedInstance.PlaySound(PoofSound, true);
		}
		// NONE is the opt-out value, so no stat is incremented.
		if (StatType != MissionManager.StatsTypes.NONE)
		{
			MissionManager.Instance.IncStat(StatType);
		}
		// Respawn runs after the effects, which are created at the current position.
		Respawn();
		// Sets the squad manager's cancelTouch flag before the base tap handling runs.
		SquadManager.Instance.cancelTouch = true;
		base.OnPress();
	}

	public virtual void Respawn()
	{
	}

	protected virtual void Appear()
	{
		if ((bool)AppearParticle)
		{
			ObjectPoolManager.CreatePooledParticle(AppearParticle, cachedTransform.position, cachedTransform.rotation, 1f);
		}
	}

	protected virtual bool WakeFromSleep()
	{
		// Returns true only once the sleep time has passed.
		if (Sleeping)
		{
			return false;
		}
		return true;
	}
}
