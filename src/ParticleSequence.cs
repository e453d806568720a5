/*
 * Plays the prefabs in particles one after another at a followed position and destroys its own
 * GameObject once the last one has finished. Nothing runs until bInit is true. Each Update then
 * advances one shared timer and moves the live effect to the target, or to targetPos, raised by
 * 0.4. It then either spawns the next prefab or decides whether the current one is done.
 * ParticleEventTrigger and timeOverride are read at the same index as particles, so they must be
 * at least as long.
 */
using System;
using UnityEngine;
public class ParticleSequence : MonoBehaviour
{
	public enum ParticleSequenceEvent
	{
		PSE_Time,
		PSE_Destruction
	}

	public GameObject[] particles;

	public ParticleSequence.ParticleSequenceEvent[] ParticleEventTrigger;

	public float[] timeOverride;

	private int CurrentParticleID;

	private GameObject CurrentParticle;

	private float CurrentDuration;

	private float CurrentTimer;

	public GameObject target;

	public float particleSize = 1f;

	private Vector3 loc;

	/// <summary>
	/// Index of the prefab last spawned. While it differs from CurrentParticleID, the next Update
	/// spawns particles[CurrentParticleID], so -1 makes the first Update spawn index 0.
	/// </summary>
	private int currParticle = -1;

	public Vector3 targetPos = Vector3.zero;

	public bool bInit;

	public bool UseTintColor;

	public Color TintColor = Color.white;

	private void Start()
	{
	}

	private void Update()
	{
		if (!this.bInit)
		{
			return;
		}
		this.CurrentTimer += Time.deltaTime;
		// The check runs before the step advance below. For example, with a 2 s last effect and no
		// override, the step advances at timer 2.0 and the object is destroyed on the following
		// frame.
		if (this.CurrentParticleID >= this.particles.Length && this.CurrentTimer >= this.CurrentDuration)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		// A non-zero targetPos wins over target, so an effect cannot be pinned exactly at the
		// origin. With neither set, loc keeps its previous value.
		if (this.target != null && this.targetPos == Vector3.zero)
		{
			this.loc = this.target.transform.position;
			this.loc.y += 0.4f;
		}
		else if (this.targetPos != Vector3.zero)
		{
			this.loc = this.targetPos;
			this.loc.y += 0.4f;
		}
		if (this.CurrentParticle != null)
		{
			this.CurrentParticle.transform.position = this.loc;
		}
		if (this.CurrentParticleID == this.currParticle)
		{
			if (this.ParticleEventTrigger[this.CurrentParticleID] == ParticleSequence.ParticleSequenceEvent.PSE_Time)
			{
				// A zero override waits for the system's duration, otherwise for the override. For
				// example, an override of 1.5 on a 3 s effect advances after 1.5 s, matching the
				// delayed Destroy scheduled at spawn.
				if ((this.timeOverride[this.CurrentParticleID] == 0f && this.CurrentTimer >= this.CurrentDuration) || (this.timeOverride[this.CurrentParticleID] != 0f && this.CurrentTimer >= this.timeOverride[this.CurrentParticleID]))
				{
					this.CurrentParticleID++;
				}
			}
			else if (this.ParticleEventTrigger[this.CurrentParticleID] == ParticleSequence.ParticleSequenceEvent.PSE_Destruction && (this.target == null || !this.target.activeSelf))
			{
				// The target is cleared, so later steps follow targetPos or stay at the last loc.
				this.target = null;
				UnityEngine.Object.Destroy(this.CurrentParticle);
				this.CurrentParticleID++;
			}
		}
		else if (this.CurrentParticleID < this.particles.Length)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(this.particles[this.CurrentParticleID], this.loc, Quaternion.identity) as GameObject;
			gameObject.transform.parent = base.transform;
			gameObject.transform.localScale = Vector3.one;
			// Local position zero keeps the effect at this object's position for the spawn frame;
			// the next Update moves it to loc.
			gameObject.transform.localPosition = Vector3.zero;
			ParticleSystem particleSystem = gameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
			Renderer component = particleSystem.GetComponent<Renderer>();
			if (this.UseTintColor && component.sharedMaterial.HasProperty("_TintColor"))
			{
				// Writing through material gives this renderer its own instance, so the shared
				// material asset keeps its colour.
				component.material.SetColor("_TintColor", this.TintColor);
			}
			if (!particleSystem.loop)
			{
				this.CurrentDuration = particleSystem.duration;
				if (this.timeOverride[this.CurrentParticleID] == 0f)
				{
					UnityEngine.Object.Destroy(gameObject, particleSystem.duration);
				}
				else
				{
					UnityEngine.Object.Destroy(gameObject, this.timeOverride[this.CurrentParticleID]);
				}
			}
			else
			{
				// Looping systems get no timed Destroy, and this duration keeps a zero-override
				// PSE_Time step waiting practically forever.
				this.CurrentDuration = 999999f;
			}
			this.CurrentParticle = gameObject;
			this.CurrentTimer = 0f;
			this.currParticle = this.CurrentParticleID;
		}
	}
}
