/*
 * Shows one achievement as a list entry with name, description, reward amounts, up to three tier
 * stars, a progress bar and a collect button. Init copies the achievement's state into the widgets
 * inherited from MissionItem, and Refresh reruns Init on the stored achievement before asking the
 * shared MissionsPanel to refresh. Update redraws the progress bar every frame, so the counts
 * shown there follow the achievement without a full Init. Clicking collect hands the achievement
 * to MissionManager, plays a sound and a particle effect, and then calls Refresh so the row shows
 * the new level.
 */
using UnityEngine;

public class AchievementItem : MissionItem
{
    public UIWidget _collectButton;

    private BaseAchievement achievement;

    public UIWidget _achievementContainer;
    public UIWidget _emptyContainer;
    public GameObject star1;
    public GameObject star2;
    public GameObject star3;
    
    /// <summary>
    /// Does nothing until Init has stored an achievement, since every widget value comes from it.
    /// </summary>
    protected override void Refresh()
    {
        if (achievement == null)
        {
            return;
        }
        
        // Glow is switched off first, and Init turns it back on only when the collect button
        // becomes active, so a row that was just claimed stops glowing.
        Glow(false);
        Init(achievement);

        bool visible = (achievement != null);
        if (_emptyContainer)
        {
            _emptyContainer.alpha = visible ? 0f : 1f;
        }

        if (_achievementContainer)
        {
            _achievementContainer.alpha = visible ? 1f : 0f;
        }

        // The panel refresh runs after this row is redrawn, so it sees the achievement's updated
        // state.
        if (MissionsPanel.instance)
        {
            MissionsPanel.instance.Refresh();
        }
    }

    public void Init(BaseAchievement newAchievement)
    {
        // The achievement is stored before the null check, so passing null clears the row's
        // reference and later Refresh and Update calls do nothing.
        achievement = newAchievement;
        if (achievement == null)
        {
            return;
        }
        
        if (_name)
        {
            _name.text = Language.Get(achievement.Name, "Missions");
        }
        
        if (_description)
        {
            if (achievement.FullyCompleted)
            {
                _description.text = string.Empty;
            }
            else if (achievement.Name == "MISSION_NAME_SOCIAL_BREAKTHROUGH")
            {
                // This achievement has a separate description for each level, so the current level
                // is appended to the key: at level 2 the key ends in "_DESC2".
                _description.text = Language.Get(achievement.Name + "_DESC" + achievement.CurrentLevel, "Missions");
            }
            else
            {
                // Other descriptions hold an {X} placeholder that is replaced by the target value,
                // so a target of 50 turns "{X}" into "50".
                _description.text = Language.Get(achievement.Name + "_DESC", "Missions").Replace("{X}", achievement.GetTargetValue().ToString());
            }
        }

        if (_rewardTitle && achievement.FullyCompleted)
        {
            _rewardTitle.text = string.Empty;
        }
        
        if (_skullReward)
        {
            // Each reward icon is shown only when its amount is above zero, while the labels below
            // are filled in either way.
            _skullReward.alpha = achievement.GetSkullAmount() > 0f ? 1f : 0f;
        }
        
        if (_skullRewardLabel)
        {
            _skullRewardLabel.text = achievement.GetSkullAmount().ToString();
        }

        if (_xpReward)
        {
            _xpReward.alpha = achievement.GetXpAmount() > 0f ? 1f : 0f;
        }
        
        if (_xpRewardLabel)
        {
            _xpRewardLabel.text = "+" + achievement.GetXpAmount();
        }
        
        if (_swapPriceLabel)
        {
            _swapPriceLabel.text = MissionManager.Instance.SWAP_SKULL_COST.ToString();
        }
		
		if(_collectButton)
		{
            // A row is claimable when the current level is completed but the achievement as a
            // whole is not, and CanClaim uses the same test.
            bool active = achievement.Completed && ! achievement.FullyCompleted;
            NGUITools.SetActive(_collectButton.cachedGameObject, active);
            Glow(active);
		}
        
        // Stars show finished tiers: CurrentLevel 1 gives tier 0 and no stars, CurrentLevel 3
        // gives tier 2 and two stars, and a fully completed achievement shows three. A tier
        // outside 0 to 3 matches no case and leaves the stars as they were.
        int tierToShow = achievement.CurrentLevel-1;
        if(achievement.FullyCompleted)
        {
            tierToShow = 3;
        }
        switch(tierToShow)
        {
            case 3:
                // Each star is toggled only when its state differs from the one wanted.
                if(!NGUITools.GetActive(star1))
                {
                    NGUITools.SetActive(star1, true);
                }
                if(!NGUITools.GetActive(star2))
                {
                    NGUITools.SetActive(star2, true);
                }
                if(!NGUITools.GetActive(star3))
                {
                    NGUITools.SetActive(star3, true);
                }
                break;
            case 2:
                if(!NGUITools.GetActive(star1))
                {
                    NGUITools.SetActive(star1, true);
                }
                if(!NGUITools.GetActive(star2))
                {
                    NGUITools.SetActive(star2, true);
                }
                if(NGUITools.GetActive(star3))
                {
                    NGUITools.SetActive(star3, false);
                }
                break;
            case 1:
                if(!NGUITools.GetActive(star1))
                {
                    NGUITools.SetActive(star1, true);
                }
                if(NGUITools.GetActive(star2))
                {
                    NGUITools.SetActive(star2, false);
                }
                if(NGUITools.GetActive(star3))
                {
                    NGUITools.SetActive(star3, false);
                }
                break;
            case 0:
                if(NGUITools.GetActive(star1))
                {
                    NGUITools.SetActive(star1, false);
                }
                if(NGUITools.GetActive(star2))
                {
                    NGUITools.SetActive(star2, false);
                }
                if(NGUITools.GetActive(star3))
                {
                    NGUITools.SetActive(star3, false);
                }
                break;
        }
        // Init draws the bar once itself, so a new row is correct before its first Update.
        UpdateProgressBarStatus();
    }
	
	/// <summary>
	/// AchievementPanel uses this to find the first row to scroll to, and a row without an
	/// achievement is never claimable.
	/// </summary>
	public bool CanClaim()
	{
		if(achievement != null)
		{
			return achievement.Completed && !achievement.FullyCompleted;
		}
		return false;
	}

    protected override void Update()
    {
        base.Update();
        UpdateProgressBarStatus();
    }

    private void UpdateProgressBarStatus()
    {
        if (achievement == null)
        {
            return;
        }

        int currentValue = achievement.GetCurrentValue();
        int targetValue = achievement.GetTargetValue();

        // A target of zero or less would divide by zero, so in that case the label and the bar are
        // left untouched.
        if (targetValue > 0)
        {
            if (_progressLabel)
            {
                if (achievement.FullyCompleted)
                {
                    _progressLabel.text = Language.Get("MISSION_PROGRESS_BAR_COMPLETED", "DailyMissions");
                }
                else
                {
                    _progressLabel.text = currentValue.ToString() + " / " + targetValue.ToString();
                }
            }

            if (_progressBar)
            {
                // The ratio is clamped so that overshooting progress just fills the bar: 7 of 5
                // gives 1.4, which is shown as 1.
                _progressBar.value = Mathf.Clamp01((float)currentValue / targetValue);
            }
        }
    }
	
	public void ClaimAchievementClicked()
    {
        if (achievement == null)
        {
            return;
        }

        // The clip is loaded from Resources and copied with Instantiate, and a null result skips
        // the sound.
        AudioClip soundEffect = Instantiate(Resources.Load("SFX/level_up_chest")) as AudioClip;
        if (soundEffect)
        {
            NGUITools.PlaySound(soundEffect);
        }

        // Collecting happens before the Refresh below, so the redraw shows the state after
        // claiming.
        MissionManager.Instance.CollectAchievement(achievement);

        if (_collectButton)
        {
            GameObject particleEffect = Instantiate(Resources.Load("Particles/DailyMissions/CollectDailyMission")) as GameObject;
            // Parenting to the button makes the zero local position and unit scale below place the
            // effect on it.
            particleEffect.transform.parent = _collectButton.cachedTransform;
            particleEffect.transform.localPosition = Vector3.zero;
            particleEffect.transform.localScale = Vector3.one;
            
            // Unparenting keeps the world position just set, so the effect stays where the button
            // was and no longer follows the button's transform.
            particleEffect.transform.parent = null;
        }
        
        Refresh();
    }
}
