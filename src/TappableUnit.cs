/*
 * Lets a tapped prop play a weighted-random animation, with an optional sound, and then return to
 * its idle loop. OnPress asks GetRandomEffectIndex for an entry in randomEffects, looks up that
 * entry's clip on the cached Animation, and sets idleInterrupt to block further taps until the
 * clip has finished plus a pause. OnPress does nothing while the animation field is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TappableUnit : TouchableObject
{
	public UnitTypes unitType;
	public string propName = string.Empty;
	public string idleAnimation;
	[Serializable]
	public struct RandomTapEffect
	{
		public string animation;
		public string sfx;
		public int randomWeight;
	}

	[NonSerialized]
	private new Animation animation;
	[Tooltip("Random effects. Get's played when unit is tapped.")]
	public List<RandomTapEffect> randomEffects = new List<RandomTapEffect>();
	[NonSerialized]
	private float idleInterrupt = -1f;

	/// <summary>
	/// Picks an entry in one pass, in proportion to its weight: entry i replaces the current choice
	/// when a draw in [0, total so far + its weight) lands at or above the old total. With weights
	/// 1 and 3, entry 0 is always taken first, then entry 1 takes over with chance 3/4. An empty
	/// list returns -1.
	/// </summary>
	public int GetRandomEffectIndex()
	{
		int totalWeight = 0;
		var selectedIndex = -1;
		for(int i = 0, max = randomEffects.Count; i < max; ++i)
		{
			var randomWeight = randomEffects[i].randomWeight;
			var n = UnityEngine.Random.Range(0, totalWeight + randomWeight);
			if (n >= totalWeight)
			{
				selectedIndex = i;
			}
			totalWeight += randomWeight;
		}
		return selectedIndex;
	}

	/// <summary>
	/// Rescales the weights to whole percentages of their sum, rounded down, so weights 1 and 3
	/// become 25 and 75.
	/// </summary>
	public void NormalizeRandomWeights()
	{
		var totalWeight = 0;
		foreach (var tapEffect in randomEffects)
		{
			totalWeight += tapEffect.randomWeight;
		}
		var normailzationDivisor = 1.0f / totalWeight;
		for (var i = 0; i < randomEffects.Count; ++i)
		{
			var randomEffect = randomEffects[i];
			randomEffect.randomWeight = Mathf.FloorToInt(randomEffect.randomWeight * normailzationDivisor * 100.0f);//100 added for better accuracy
			randomEffects[i] = randomEffect;
		}
	}

	public override void Start()
	{
		base.Start();
		
		if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
		{
			StartCoroutine(_StartRoutine(unitType));
		}
	}
	
	IEnumerator _StartRoutine(UnitTypes unitType)
	{
		yield return new WaitForEndOfFrame();
	}


	public override void OnPress()
	{
		PirateEventCreator.SendNextStepEvent(gameObject.name + " tapped");
		// idleInterrupt starts at -1, so the first tap always passes the check.
		if (Time.time > idleInterrupt)
		{
			if (animation == null)
			{
				return;
			}
			
			var index = GetRandomEffectIndex();
			if (index < 0)
			{
				return;
			}
			AnimationState state;
			var effect = randomEffects[index];
			if (!string.IsNullOrEmpty(effect.animation))
			{
				state = animation[randomEffects[index].animation];
				if (state != null)
				{
					var effect1 = randomEffects[index];
					if (!string.IsNullOrEmpty(effect1.sfx))
					{
						AudioManager.sharedInstance.PlaySound(randomEffects[index].sfx, SoundInterruptType.DontInterrupt, false);
					}


					// Taps are ignored until the chosen clip has played through and 10 more
					// seconds have passed.
					idleInterrupt = Time.time + state.length + 10.0f;
					animation.CrossFade(randomEffects[index].animation, 0.2f);
					// The idle clip is queued behind the effect, so the prop returns to idle
					// without a further call.
					if(!string.IsNullOrEmpty(idleAnimation))
						animation.CrossFadeQueued(idleAnimation, 0.2f);
				}
			}
		}
	}
}
