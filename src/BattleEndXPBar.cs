/*
 * Animates the leader's experience bar on the battle-end screen. It counts up from the XP and
 * level held before the battle to the leader's current XP and level. Fill is the entry point: with
 * no leader it blanks the bar, otherwise it starts AnimateXPGain. That coroutine reads the
 * per-level thresholds from LeaderManager, plays a looping fill sound and a particle on the slider
 * thumb, and pauses at each level boundary for level-up effects. The sound and thumb particle are
 * kept in fields so OnDestroy can remove them if the screen closes before the coroutine finishes.
 */
using UnityEngine;
using System.Collections;

public class BattleEndXPBar : MonoBehaviour
{
	public UISlider xpSlider;

	public UILabel xpLabel;

	public UILabel xpLevel;

	public Transform master;

	private GameObject fillAudioObject;

	private GameObject fillParticleObject;

	/// <summary>
	/// Destroying this object also stops the coroutine before it reaches its own cleanup, so these
	/// two objects are destroyed here. Once the coroutine has destroyed them itself, Unity's null
	/// comparison makes both checks false.
	/// </summary>
	private void OnDestroy()
	{
		if (this.fillAudioObject != null)
		{
			Object.Destroy(this.fillAudioObject);
		}
		if (this.fillParticleObject != null)
		{
			Object.Destroy(this.fillParticleObject);
		}
	}

	public void Fill()
	{
		if (LeaderManager.Instance.Leader == UnitTypes.NONE)
		{
			this.xpSlider.value = 0f;
			this.xpLabel.text = string.Empty;
			this.xpLevel.text = string.Empty;
		}
		else
		{
			base.StartCoroutine(this.AnimateXPGain());
		}
	}

	private IEnumerator AnimateXPGain()
	{
		float fillXP = LeaderManager.Instance.previousXP;
		int level = LeaderManager.Instance.previousLevel;
		// At the maximum level the bar is shown full with the localized max-level text, and
		// nothing is animated or loaded.
		if (level == LeaderManager.LEADER_MAX_LEVEL)
		{
			this.xpSlider.value = 1f;
			this.xpLevel.text = string.Empty + level;
			this.xpLabel.text = Language.Get("LEADER_MAX_LEVEL", "Units");
		}
		else
		{
			// Fraction of one level's XP span added per second, so any level takes about four
			// seconds to fill whatever its size.
			float speed = 0.25f;
			int xpFrom = 0;
			int xpTo = 0;
			LeaderXPLevelData data;
			if (LeaderManager.Instance.leaderXPLevels.TryGetValue(level, out data))
			{
				xpFrom = data.requiredxp;
			}
			LeaderXPLevelData data2;
			if (LeaderManager.Instance.leaderXPLevels.TryGetValue(level + 1, out data2))
			{
				xpTo = data2.requiredxp;
			}
			// xpFrom and xpTo are the cumulative thresholds of the current and next level. For
			// example, 100 and 250 with fillXP 175 give a span of 150, a starting slider value of
			// 0.5 and the label "175 / 250".
			int xpLevel = xpTo - xpFrom;
			this.xpSlider.value = (fillXP - (float)xpFrom) / (float)xpLevel;
			this.xpLabel.text = string.Concat(new object[]
			{
				Mathf.CeilToInt(fillXP),
				" / ",
				xpTo
			});
			this.xpLevel.text = string.Empty + level;
			yield return new WaitForSeconds(3f);
			GameObject xpParticleGameObject = Object.Instantiate(Resources.Load("Particles/GainXpBarParticle")) as GameObject;
			this.fillParticleObject = xpParticleGameObject;
			xpParticleGameObject.transform.parent = this.xpSlider.thumb.transform;
			xpParticleGameObject.transform.localPosition = Vector3.zero;
			Transform xpChild = xpParticleGameObject.transform.GetChild(0);
			xpChild.localPosition = new Vector3(xpChild.localPosition.x + 0.01f, xpChild.localPosition.y, xpChild.localPosition.z);
			GameObject audioSourceGameObject = new GameObject();
			this.fillAudioObject = audioSourceGameObject;
			audioSourceGameObject.transform.position = Vector3.zero;
			AudioSource xpAudioSource = audioSourceGameObject.AddComponent<AudioSource>();
			xpAudioSource.clip = (Resources.Load("SFX/gain_xp") as AudioClip);
			xpAudioSource.loop = true;
			xpAudioSource.Play();
			// Runs until the shown XP reaches the leader's current XP and every level gained
			// during the battle has been played through.
			while (Mathf.CeilToInt(fillXP) < LeaderManager.Instance.Leader_XP || level < LeaderManager.Instance.Leader_XPLevel)
			{
				fillXP += (float)xpLevel * speed * Time.deltaTime;
				// Crossing the next threshold shows the bar full and plays the level-up effects.
				// It then waits two seconds with the fill sound paused before switching to the
				// next level's span.
				if (xpTo <= fillXP)
				{
					this.xpSlider.value = 1f;
					this.xpLabel.text = string.Concat(new object[]
					{
						xpTo,
						" / ",
						xpTo
					});
					GameObject xpBarGameObject = Object.Instantiate(Resources.Load("Particles/LevelUpBarParticle")) as GameObject;
					xpBarGameObject.transform.parent = this.xpLevel.transform.parent;
					xpBarGameObject.transform.localPosition = Vector3.zero;
					GameObject xpHeroGameObject = Object.Instantiate(Resources.Load("Particles/LevelUpHeroParticle")) as GameObject;
					xpHeroGameObject.transform.parent = this.master;
					xpHeroGameObject.transform.localPosition = Vector3.zero;
					AudioManager.sharedInstance.PlaySound("SFX/gain_level", true);
					xpAudioSource.Pause();
					yield return new WaitForSeconds(2f);
					level++;
					this.xpLevel.text = string.Empty + level;
					if (level == LeaderManager.LEADER_MAX_LEVEL)
					{
						this.xpSlider.value = 1f;
						break;
					}
					xpFrom = xpTo;
					if (LeaderManager.Instance.leaderXPLevels.TryGetValue(level + 1, out data2))
					{
						xpTo = data2.requiredxp;
					}
					xpLevel = xpTo - xpFrom;
					xpAudioSource.Play();
				}
				// Clamping stops the final frame from overshooting the leader's XP, so the loop
				// ends on the exact value and the label matches it.
				fillXP = Mathf.Clamp(fillXP, 0f, (float)LeaderManager.Instance.Leader_XP);
				this.xpSlider.value = (fillXP - (float)xpFrom) / (float)xpLevel;
				this.xpLabel.text = string.Concat(new object[]
				{
					Mathf.CeilToInt(fillXP),
					" / ",
					xpTo
				});
				yield return null;
			}
			// The sound and thumb particle are removed when the loop ends; the level-up
			// particles are never destroyed here.
			Object.Destroy(audioSourceGameObject);
			Object.Destroy(xpParticleGameObject);
		}
		yield break;
	}
}
