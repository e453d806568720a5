/*
 * Drives the raid HUD's Animator. Each Show method enables it, plays a named state and starts
 * WaitForIdle, which keeps the animator running until it is back in one of the two idle states and
 * then disables it. A separate, optional Animator on the Progress_Award child shows the progress
 * banner. The banner's text depends on the mansionMessageShown flag, which InitializeStars resets.
 * The selection and consumables states also switch whether the SquadBuilder child may spawn units,
 * and the remaining methods play sounds or pass a warning text to GUIManager.
 */
using UnityEngine;
using System.Collections;

public class BattleHudAnimation : MonoBehaviour
{
	private Animator anim;

	private Animator animProgressAward;

	private bool mansionMessageShown;

	public string IdleAnim;

	public string IdleAnim2;

	private bool preventMultiplePlay;

	/// <summary>
	/// An Animator is added when none exists, so later calls always have one. The banner animator
	/// stays null when the Progress_Award child is missing, and the methods that use it check for
	/// that.
	/// </summary>
	private void Start()
	{
		this.anim = base.gameObject.GetComponent<Animator>();
		if (this.anim == null)
		{
			this.anim = base.gameObject.AddComponent<Animator>();
		}
		if (base.transform.FindChild("Progress_Award") != null)
		{
			this.animProgressAward = base.transform.FindChild("Progress_Award").GetComponent<Animator>();
		}
		else
		{
			this.animProgressAward = null;
		}
		base.StartCoroutine(this.WaitForIdle());
	}

	private void OnDestroy()
	{
		ToolKit.ClearAnimations(base.gameObject);
	}

	/// <summary>
	/// Only one instance runs at a time: a call made while another is waiting returns at once and
	/// relies on the running one to disable the animator. The first frame is skipped so that the
	/// state requested by a preceding Play is the one that gets checked.
	/// </summary>
	private IEnumerator WaitForIdle()
	{
		if (!this.preventMultiplePlay)
		{
			this.preventMultiplePlay = true;
			yield return null;
			// The animator is re-enabled every frame while a non-idle state plays; reaching either
			// idle state name ends the wait and freezes it there.
			while (!this.anim.GetCurrentAnimatorStateInfo(0).IsName(this.IdleAnim) && !this.anim.GetCurrentAnimatorStateInfo(0).IsName(this.IdleAnim2))
			{
				this.anim.enabled = true;
				yield return null;
			}
			this.anim.enabled = false;
			this.preventMultiplePlay = false;
		}
		yield break;
	}

	internal void ShowSelectionSwitch()
	{
		if (this.anim)
		{
			this.anim.enabled = true;
			this.anim.Play("Raid_Gameplay_Selection_Switch");
		}
		// Switching back to unit selection lets SquadBuilder spawn units again; ShowConsumables
		// turns spawning off.
		base.transform.Find("SquadBuilder").GetComponent<SquadBuilder>().canSpawn = true;
		base.StartCoroutine(this.WaitForIdle());
	}

	internal void ShowConsumables()
	{
		if (this.anim)
		{
			this.anim.enabled = true;
			this.anim.Play("Raid_Gameplay_Select_Consumables");
		}
		base.transform.Find("SquadBuilder").GetComponent<SquadBuilder>().canSpawn = false;
		base.StartCoroutine(this.WaitForIdle());
	}

	internal void ShowProgressAward(int progress)
	{
		if (this.animProgressAward != null)
		{
			this.animProgressAward.enabled = true;
			this.animProgressAward.Play("Raid_Gameplay_Progress_Award");
		}
		base.StartCoroutine(this.WaitForIdle());
		AudioManager.sharedInstance.PlaySound("raid_progress_star", true);
		Transform tText = base.transform.FindChild("Progress_Award/Banner/Banner_Text/Label");
		UILabel lText = (!(tText != null)) ? null : tText.GetComponent<UILabel>();
		// Progress values other than 1 or 2 leave the banner text as it was, while the sound and
		// animation still play.
		if (lText)
		{
			// The mansion banner is shown once: for progress 1 only when the mansion was destroyed, otherwise
			// for progress 2.
			if (progress == 1)
			{
				if (RaidManager.Instance.IsConquerAchieved())
				{
					lText.text = Language.Get("RAID_PROGRESS_MANSION", "Text");
					this.mansionMessageShown = true;
				}
				else
				{
					lText.text = Language.Get("RAID_PROGRESS_50", "Text");
				}
			}
			else if (progress == 2)
			{
				if (this.mansionMessageShown)
				{
					lText.text = Language.Get("RAID_PROGRESS_50", "Text");
				}
				else
				{
					lText.text = Language.Get("RAID_PROGRESS_MANSION", "Text");
				}
			}
		}
	}

	/// <summary>
	/// Readies the HUD for a new battle: the animator goes back to its idle state and the
	/// progress banner starts over.
	/// </summary>
	internal void Initialize()
	{
		if (this.anim && !string.IsNullOrEmpty(this.IdleAnim))
		{
			this.anim.enabled = true;
			this.anim.Play(this.IdleAnim);
			base.StartCoroutine(this.WaitForIdle());
		}
		this.InitializeStars();
	}

	/// <summary>
	/// No star banner has been shown yet, so the mansion banner may show again.
	/// </summary>
	internal void InitializeStars()
	{
		this.mansionMessageShown = false;
		if (this.animProgressAward != null)
		{
			this.animProgressAward.enabled = false;
		}
	}

	internal void PlayWarning(string text)
	{
		// Nothing is shown when there is no GUIManager instance or the text is null or empty.
		if (GUIManager.Instance && !string.IsNullOrEmpty(text))
		{
			GUIManager.Instance.ShowImportantMessage(text);
		}
	}

	/// <summary>
	/// Warns that the raid clock is running out by showing the time left, e.g. "00:30".
	/// </summary>
	internal void PlayTimeAlert()
	{
		if (RaidManager.Instance == null)
		{
			return;
		}
		System.TimeSpan timeLeft = RaidManager.Instance.GetTimeLeft();
		// Only the Minutes and Seconds components are shown, so 1h 02m 05s appears as "02:05". For
		// a negative span such as minus ten seconds, both parts are clamped to zero and it shows
		// "00:00".
		this.PlayWarning(string.Format("{0}:{1}", System.Math.Max(0, timeLeft.Minutes).ToString("00"), System.Math.Max(0, timeLeft.Seconds).ToString("00")));
	}

	internal void GoldCollected()
	{
		AudioManager.sharedInstance.PlaySound("SFX/pick_up_money", true);
	}

	internal void RumCollected()
	{
		AudioManager.sharedInstance.PlaySound("SFX/collect_rum", true);
	}

	internal void HandleHudEventA()
	{
	}

	internal void HandleHudEventB()
	{
	}

	internal void HandleHudEventC()
	{
	}

	internal void ShowEnd()
	{
		if (this.anim)
		{
			this.anim.enabled = true;
			this.anim.Play("Raid_Gameplay_End");
		}
		base.StartCoroutine(this.WaitForIdle());
	}

	internal void HandleItemEvent(string itemName)
	{
	}

	internal void HandleHudEventD()
	{
	}

	internal void HandleHudEventE()
	{
	}
}
