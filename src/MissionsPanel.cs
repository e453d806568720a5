/*
 * Drives the missions window: it shows reward indicators on the quest and achievement tabs and
 * swaps the guide character portrait beside them. Other code calls Refresh to mark the panel
 * dirty, and Update then recomputes the indicators at most once per frame from MissionManager's
 * active quests and achievements. SetCharacter starts a coroutine that sends the current portrait
 * out through the Animator, loads the new texture, brings it back in and, for some characters,
 * shows a one-time intro speech bubble. Any touch release hides that bubble.
 */
using UnityEngine;
using System.Collections;

public class MissionsPanel : MonoBehaviour
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null whenever no panel is enabled.
    /// </summary>
    public static MissionsPanel instance;

    public UITabGroup tabGroup;
    public GameObject _achievementIndicator;
    public GameObject _questIndicator;
    public UITexture _character;
	public Animator _characterAnimator;
    public GameObject speechBubble;
    public UILabel speechBubbleLabel;
    
    bool achievementIndicator;
    bool questIndicator;
    // While the window is shown to the user we need to check for completed quests. Otherwise we get the notification pop out next time we let the window be updated anyway
    bool dirty;

    /// <summary>
    /// The portrait starts hidden (alpha 0, Visible false), so the first SwitchCharacter skips the
    /// fade-out and its wait.
    /// </summary>
    void Awake()
    {
        if (_character)
            _character.alpha = 0f;
        if (_characterAnimator)
            _characterAnimator.SetBool ("Visible", false);
        NGUITools.SetActive (speechBubble, false);
        // Every touch release anywhere hides the speech bubble.
        TouchManager.onRelease += OnTouchManagerOnOnRelease;
    }

    void OnTouchManagerOnOnRelease (GameObject obj)
    {
        if (NGUITools.GetActive (speechBubble))
            NGUITools.SetActive (speechBubble, false);
    }

    void OnEnable()
    {
        instance = this;
    }

    void OnDisable()
    {
        // Cleared only when it still points here, so a newer panel enabled meanwhile keeps its
        // reference.
        if (instance == this)
            instance = null;

		if(AudioManager.sharedInstance)
			AudioManager.sharedInstance.PlaySound ("button_click01", true);
    }

	// Use this for initialization
	void Start ()
    {
        RefreshIndicators();
        
        // There is a tiny bug where the Quest button remains ghosted after having been shown up at startup.
        // If that's the case we select the first tab (Quests) to fix it
        if(tabGroup)
        	tabGroup.OnClickTab(0);
	}

    public void Refresh()
    {
        dirty = true;
    }

    void Update()
    {
        // Several Refresh calls made in one frame collapse into a single recompute.
        if(dirty)
        {
            RefreshIndicators();
            dirty = false;
        }
    }
    
    void RefreshIndicators()
    {
        // Search if we should show quest reward indicator
        questIndicator = false;
        BaseQuest quest = MissionManager.Instance.CurrentActiveTimedQuest;
        // The quest indicator shows when either the timed or the general quest is completed but
        // not yet collected. The general quest is checked only if the timed one did not already
        // set it.
        if (!questIndicator && quest != null && quest.Completed() && !quest.Collected)
            questIndicator = true;
        quest = MissionManager.Instance.CurrentActiveGeneralQuest;
        if (!questIndicator && quest != null && quest.Completed() && !quest.Collected)
            questIndicator = true;

        // Search if we should show achievements reward indicator
        achievementIndicator = false;
        // Null entries are skipped, and the search stops at the first achievement that is
        // Completed but not FullyCompleted.
        for (int i = 0; i < MissionManager.Instance.Achievements.Count; ++i)
        {
            BaseAchievement achievement = MissionManager.Instance.Achievements[i];
            if (achievement != null)
            {
                if (achievement.Completed && !achievement.FullyCompleted)
                {
                    achievementIndicator = true;
                    break;
                }
            }
        }
        
        SetAchievementIndicator(achievementIndicator);
        SetQuestIndicator(questIndicator);
    }

    void SetAchievementIndicator(bool show)
    {
        // The GameObject is only touched when its active state differs from the wanted one.
        if (NGUITools.GetActive(_achievementIndicator) != show)
            NGUITools.SetActive(_achievementIndicator, show);
    }

    void SetQuestIndicator(bool show)
    {
        if (NGUITools.GetActive(_questIndicator) != show)
            NGUITools.SetActive(_questIndicator, show);
    }

    public void SetCharacter(eCharacter character)
    {
        StartCoroutine(SwitchCharacter(character));
    }

    IEnumerator SwitchCharacter(eCharacter character)
    {
        if(_characterAnimator)
        {
            // Only a portrait flagged Visible is sent out, by clearing the flag and firing Switch.
            if (_characterAnimator.GetBool("Visible"))
            {
                _characterAnimator.SetBool("Visible", false);
                _characterAnimator.SetTrigger("Switch");
            }
            // The wait is the current animator state's length plus 0.2 s, so a 0.5 s state waits
            // 0.7 s. On the first switch alpha is still 0, so there is no wait.
            if (_character.alpha > 0f)
            {
                float time = _characterAnimator.GetCurrentAnimatorStateInfo(0).length + 0.2f;
                yield return Yielders.Get(time);
            }
        }
        yield return null;

        if(_character)
        {
            // Unknown characters fall back to the lily texture.
            switch (character)
            {
                case eCharacter.LILY: _character.mainTexture = ResourceManager.Load("UICharacters/lily") as Texture; break;
                case eCharacter.DENISE: _character.mainTexture = ResourceManager.Load("UICharacters/denise") as Texture; break;
                case eCharacter.JENNY: _character.mainTexture = ResourceManager.Load("UICharacters/jenny") as Texture; break;
                default: _character.mainTexture = ResourceManager.Load("UICharacters/lily") as Texture; break;
            }
        }
        yield return null;

        if(_characterAnimator)
        {
            _characterAnimator.SetBool("Visible", true);
            _characterAnimator.SetTrigger("Switch");
        }
        // One frame passes after the trigger before the state length is read below.
        yield return null;

        float time2 = 0f;
        if (_character)
        {
            _character.alpha = 1f;
        }
        if(_characterAnimator)
        {
            time2 = _characterAnimator.GetCurrentAnimatorStateInfo(0).length + 0.2f;
            yield return Yielders.Get(time2);
        }

        // Intro bubbles need a bubble, a label and an active general quest. LILY has no case here,
        // so only DENISE and JENNY ever speak.
        if (speechBubble && speechBubbleLabel && MissionManager.Instance.CurrentActiveGeneralQuest != null)
        {
            switch (character)
            {
                case eCharacter.DENISE:
                    // The flag is written before the bubble is shown, so each intro appears once
                    // for as long as the saved preferences last.
                    if (PlayerPrefs.GetInt("MISSION_CHARACTER_DENISE_SEEN", 0) == 0)
                    {
                        PlayerPrefs.SetInt("MISSION_CHARACTER_DENISE_SEEN", 1);
                        speechBubbleLabel.text = Language.Get("DENISE_INTRO");
                        NGUITools.SetActive(speechBubble, true);

						if(AudioManager.sharedInstance)
							AudioManager.sharedInstance.PlaySound("brewmaster_respond_01", true);
                    }
                    break;
                case eCharacter.JENNY:
                    if (PlayerPrefs.GetInt("MISSION_CHARACTER_JENNY_SEEN", 0) == 0)
                    {
                        PlayerPrefs.SetInt("MISSION_CHARACTER_JENNY_SEEN", 1);
                        speechBubbleLabel.text = Language.Get("JENNY_INTRO");
                        NGUITools.SetActive(speechBubble, true);

						if(AudioManager.sharedInstance)
							AudioManager.sharedInstance.PlaySound("scoundrel_spawn_01", true);
                    }
                    break;
            }
        }
    }
}
