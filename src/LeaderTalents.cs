/*
 * Lets the player spend leader skill points across seven talent slots, keeping new points pending
 * until they are applied or cancelled. On enable, Refresh copies the committed points from
 * LeaderManager into originalValues, clears additionalValues and sets up the buttons, the stats
 * panel and a 3D leader image. RefreshText then redraws the counts, the remaining points and which
 * slots are locked. SelectTalent adds one pending point and redraws, ApplyPoints adds the pending
 * points to LeaderManager, saves and plays an upgrade effect, and Cancel drops them. ResetPoints
 * charges skulls, returns the leader to the starting point layout and saves.
 */
using UnityEngine;

/// <summary>
/// Shows the uncsrolled leader skills and descriptiosn
/// </summary>
public class LeaderTalents : LeaderStatsBase
{
    
    /// <summary>
    /// Slot order shared by every seven-element array here: the value cast to int indexes
    /// originalValues, additionalValues and the button arrays. The first three are stat slots
    /// capped at 10, and the last four are skill slots capped at 5.
    /// </summary>
    public enum LeaderTalentGroup
    {
        HEALTH,
        DAMAGE,
        SPEED,
        ACTIVE1,
        ACTIVE2,
        PASSIVE1,
        PASSIVE2
    }


    /// <summary>
    /// Found in Start from the current in-game window; it stays null when there is no window or tab
    /// group, and then the tab handling is skipped.
    /// </summary>
    private UITabGroup tabGroup;
    private UITab tab1;
    private UITab tab2;

    /// <summary>
    /// Each UI array holds one entry per LeaderTalentGroup slot, in that order; RefreshTalents
    /// returns early unless talentButtons has at least seven entries.
    /// </summary>
    public SelectLeaderTalent[] talentButtons = new SelectLeaderTalent[7];
    /// <summary>
    /// Filled in RefreshTalents from the LeaderTooltipButton on each talent button, which also
    /// receives its talent and a link back to this component.
    /// </summary>
    private LeaderTooltipButton[] talentTooltips = new LeaderTooltipButton[7];
    public UILabel[] talentButtonNames = new UILabel[7];
    public UILabel[] talentButtonPoints = new UILabel[7];
    public UISprite[] talentButtonSprites = new UISprite[7];
    public UIButton[] talentButtonComponents = new UIButton[7];
    /// <summary>
    /// Fill images showing committed plus pending points as a fraction of the slot cap; they are
    /// hidden while the slot is locked.
    /// </summary>
    public UISprite[] radialProgress = new UISprite[7];

    public UILabel talentPointsLeftText;
    public UILabel talentPointsLeftNumber;

    public UILabel resetPriceText;

    public GameObject resetPointsButton;
    public GameObject resetPointsElement;
    public GameObject applyButton;
    public GameObject cancelButton;

    public UILabel applyLabel;
    public UILabel cancelLabel;
    public UILabel resetLabel;

    public UILabel leaderLabel;

    /// <summary>
    /// Set by Populate so that listeners, the stats panel and label casing are set up once, even
    /// though OnEnable calls Refresh every time the window opens.
    /// </summary>
    bool populated;
    /// <summary>
    /// Stats panel created in Populate; RefreshText asks it to redraw after every change and skips
    /// it when it was never created.
    /// </summary>
    LeaderStatsIndicator indi;

    public XPBar xpBar;

    /// <summary>
    /// Sum of the pending additionalValues, recomputed in RefreshText only when
    /// talentPointsLeftNumber is assigned; SelectTalent and ApplyPoints read this cached sum.
    /// </summary>
    int totalNewPointsUsing;

    private void Start()
    {
        if (GUIManager.Instance.GetCurrentInGameWindow() != null)
        {
            tabGroup = GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<UITabGroup>();
            if (tabGroup != null)
            {
                Transform child = tabGroup.cachedTransform.FindChild("Tab1");
                if (child != null)
                    tab1 = child.GetComponent<UITab>();

                child = tabGroup.cachedTransform.FindChild("Tab2");
                if (child != null)
                    tab2 = child.GetComponent<UITab>();
            }
        }

        // Leader 0 gets only the first tab, selected, with the second hidden; Refresh also treats
        // leader 0 specially by showing a fallback unit.
        if (tabGroup != null && LeaderManager.Instance.Leader == 0)
        {
            tabGroup.Select(tab1);
            tabGroup.Hide(tab2);//Remove second tab if leader only has one tab
        }
    }

    /// <summary>
    /// Removes the click and press handlers added in Populate, then destroys the leader image
    /// object and the cached upgrade effect along with this window.
    /// </summary>
    private void OnDestroy()
    {

        if (resetPointsButton)
        {
            UIEventListener.Get(resetPointsButton).onClick -= ResetPoints;
        }
        if (applyButton)
        {
            UIEventListener.Get(applyButton).onClick -= ApplyPoints;
        }

        foreach (UIButton butt in talentButtonComponents)
        {
            if (butt)
            {
                UIEventListener.Get(butt.gameObject).onPress -= butt.GetComponent<LeaderTooltipButton>().HandleEvent;
            }
        }

        if (leaderImage)
            Destroy(leaderImage.gameObject);

        if (indi13xPLvlUp)
        {
            Destroy(indi13xPLvlUp);
            indi13xPLvlUp = null;
            particles13xPLvlUp = null;
        }
    }

    private void Populate()
    {
        // Guard so that a second OnEnable does not subscribe the handlers again, which would make
        // each click or press run its handler twice.
        if (populated) return;

        populated = true;

        Transform k13;

        if (resetPointsButton)
        {
            UIEventListener.Get(resetPointsButton).onClick += ResetPoints;
        }
        if (applyButton)
        {
            UIEventListener.Get(applyButton).onClick += ApplyPoints;
        }

        // Press events go to the tooltip on each talent button, so every talentButtons entry must
        // be assigned and carry a LeaderTooltipButton.
        foreach (SelectLeaderTalent butt in talentButtons)
        {
            UIEventListener.Get(butt.gameObject).onPress += butt.GetComponent<LeaderTooltipButton>().HandleEvent;
        }

         // Stats_InsertHere is a placeholder: the LeaderStats prefab is spawned at its position,
         // moved under the same parent, and the placeholder is destroyed. If either the prefab or
         // the placeholder is missing, no panel is made and indi stays null.
         k13 = cachedTransform.FindChild("Stats_InsertHere");
        {

            Object stats = Resources.Load("GUI/Bars/LeaderStats");
            if (stats && k13)
            {

                GameObject stats13 = Instantiate(stats, k13.transform.position, Quaternion.identity) as GameObject;

                indi = stats13.GetComponent<LeaderStatsIndicator>();
                indi.talents = this;
                stats13.transform.parent = k13.parent;
                // Reset after reparenting, because changing the parent keeps the world scale and
                // would otherwise leave the panel with a changed local scale.
                stats13.transform.localScale = Vector3.one;
                Destroy(k13.gameObject);
            }

            applyLabel.text = applyLabel.text.ToUpper();
            cancelLabel.text = cancelLabel.text.ToUpper();
            resetLabel.text = resetLabel.text.ToUpper();

            if (talentPointsLeftText != null)
            {
                talentPointsLeftText.text = Language.Get("UI_LEADER_SKILL_LEADER_POINTS", "Text");
            }
        }
    }




    /// <summary>
    /// Runs each time the window becomes active, so Refresh throws away any pending points from a
    /// previous opening before the text is redrawn.
    /// </summary>
    private void OnEnable()
    {
        Refresh();
        RefreshText();
    }

    private void Refresh()
    {
        Populate();

        // Snapshot of committed points in LeaderTalentGroup order: hitpoints, damage, movement,
        // then the two actives and the two passives.
        originalValues = new int[]{
                    LeaderManager.Instance.Leader_Points_Hitpoints,
                    LeaderManager.Instance.Leader_Points_Damage,
                    LeaderManager.Instance.Leader_Points_Movement,
                    LeaderManager.Instance.Leader_Points_Active1,
                    LeaderManager.Instance.Leader_Points_Active2,
                    LeaderManager.Instance.Leader_Points_Passive1,
                    LeaderManager.Instance.Leader_Points_Passive2};
        
        // Pending points start at zero for every slot on each refresh.
        additionalValues = new int[7];

        // Reuses any GameObjectImageGenerator already in the scene; otherwise one is loaded from
        // GUI/GameObjectImage and placed at 10000 on each axis. Either way the leader model is
        // set, using LEADER_WALKER_LE_PLANC when LeaderManager reports leader 0.
        leaderImage = FindObjectOfType<GameObjectImageGenerator>();

        if (leaderImage)
        {
            leaderImage.BackgroundColor = new Color(0.29019608f, 0.30196077f, 0.29019609f, 0f);

            if (LeaderManager.Instance.Leader != 0)
            {
                leaderImage.SetLeaderLoungeUnit(LeaderManager.Instance.Leader);
            }
            else
            {
                leaderImage.SetLeaderLoungeUnit(UnitTypes.LEADER_WALKER_LE_PLANC);
            }
        }
        else
        {
            Object stats = Resources.Load("GUI/GameObjectImage");
            if (stats)
            {
                GameObject obj = Instantiate(stats, new Vector3(10000f, 10000f, 10000f), Quaternion.identity) as GameObject;

                leaderImage = obj.GetComponent<GameObjectImageGenerator>();

                if (leaderImage)
                {
                    leaderImage.BackgroundColor = new Color(0.29019608f, 0.30196077f, 0.29019609f, 0f);
                    
                    if (LeaderManager.Instance.Leader != 0)
                    {
                        leaderImage.SetLeaderLoungeUnit(LeaderManager.Instance.Leader);
                    }
                    else
                    {
                        leaderImage.SetLeaderLoungeUnit(UnitTypes.LEADER_WALKER_LE_PLANC);
                    }
                }
            }
            else
            {
                Debug.LogError("Missing GameObjectImage generator texture!");
            }
        }

        // Leader3DImage is looked up once under this transform and then given the generator's
        // camera, so the 3D view shows whichever generator was found or made above.
        if (leaderImage)
        {
            if (Leader3DImage == null)
            {
                Transform q = base.transform.FindChild("Leader3DImage");
                
                Leader3DImage = q == null ? null : q.GetComponent<EnableBuildingCamera>();
            }

            if (Leader3DImage)
            {
                Leader3DImage.buildingCamera = leaderImage.rtsCamera;
            }

        }

        xpBar.Refresh(LeaderManager.Instance.Leader);
        RefreshTalents();
    }

    /// <summary>
    /// Refresh the value of each selection [from 0 to 10] as well as allocate the parameters for each button
    /// </summary>
    private void RefreshTalents()
    {
        // j marks the first skill slot; stat slots 0–2 are left out of the icon, name and point
        // updates below.
        int j = 3;
        if (talentButtons.Length < 7)
        {
            return;
        }

        // Stat slots have fixed talents, while the four skill slots take whatever talents
        // LeaderManager assigns to the current leader.
        talentButtons[0].talent = TalentTypes.HEALTH;
        talentButtons[1].talent = TalentTypes.DAMAGE;
        talentButtons[2].talent = TalentTypes.SPEED;
        talentButtons[3].talent = LeaderManager.Instance.Active_Talent_1;
        talentButtons[4].talent = LeaderManager.Instance.Active_Talent_2;
        talentButtons[5].talent = LeaderManager.Instance.Passive_Talent_1;
        talentButtons[6].talent = LeaderManager.Instance.Passive_Talent_2;

        // Every tooltip gets the same talent as its button and a link back here, which ShowTooltip
        // passes on when it asks for the talent level.
        for (int i = 0; i < talentButtons.Length; i++)
        {
            talentTooltips[i] = talentButtons[i].GetComponent<LeaderTooltipButton>();
            talentTooltips[i].talent = talentButtons[i].talent;
            talentTooltips[i].leaderTalents = this;
        }

        RefreshLeaderPartical(LeaderManager.Instance.Leader);

        for (int i = j; i < talentButtons.Length; ++i)
        {
            if (i == 3)
            {
                if (talentButtonSprites[i] != null)
                    talentButtonSprites[i].spriteName = GetTalentIconName(talentButtons[i].talent);
            }
            else if (i == 4)
            {
                if (talentButtonSprites[i] != null)
                    talentButtonSprites[i].spriteName = GetTalentIconName(talentButtons[i].talent);
            }
            else
            {
                if (talentButtonSprites[i] != null)
                    talentButtonSprites[i].spriteName = GetTalentIconName(talentButtons[i].talent);
            }
            // The name key is LEADER_SKILL_NAME_ plus the upper-cased talent name; for example, a
            // talent named STUN reads LEADER_SKILL_NAME_STUN.
            if (talentButtonNames[i] != null)
                talentButtonNames[i].text = Language.Get("LEADER_SKILL_NAME_" + talentButtons[i].talent.ToString().ToUpper(), "Text");

            if (talentButtonPoints[i] != null)
            {
                // Plain committed count; on enable, RefreshText runs right after and overwrites it
                // with the count/cap form.
                talentButtonPoints[i].text = originalValues[i].ToString();
            }
        }
    }

    /// <summary>
    /// Refresh the labels for the fields such as total points, point requirement for each tier, etc.,
    /// Also updates the currently selected values for each talent that the player has selected.
    /// </summary>
    private void RefreshText()
    {
        leaderLabel.text = Language.Get(LeaderManager.Instance.Leader.ToString(), "Text");


        if (talentPointsLeftNumber)
        {
            totalNewPointsUsing = 0;
            //calculate additional values
            for (int i = 0; i < additionalValues.Length; ++i)
            {
                totalNewPointsUsing += additionalValues[i];
            }

            // Points left = skill points earned − points already committed − pending; for example,
            // 12 earned, 7 committed and 3 pending shows 2.
            talentPointsLeftNumber.text = (LeaderManager.Instance.Leader_Skillpoints - LeaderManager.Instance.GetLeaderUsedSkillpoints() - totalNewPointsUsing).ToString();
        }

        if (resetPriceText)
        {
            resetPriceText.text = LeaderManager.Instance.GetLeaderResetPrice.ToString();
        }

        //If we have unsaved points reset button is -> apply/cancel
        //else its the reset button!
        bool uncommited = false;

        // Any slot with a pending point swaps the reset control for Apply and Cancel; with nothing
        // pending, only the reset control is shown.
        for (int i = 0; i < additionalValues.Length; ++i)
        {
            if (additionalValues[i] > 0)
            {
                uncommited = true;
            }
        }

        NGUITools.SetActive(applyButton, uncommited);
        NGUITools.SetActive(cancelButton, uncommited);
        NGUITools.SetActive(resetPointsElement, !uncommited);


        int max = 10;

        for (int i = 0; i < talentButtons.Length; i++)
        {
            if (talentButtonPoints[i] != null)
            {
                // The cap is 10 for the three stats (indexes 0–2) and 5 for the skill slots; for
                // example, a skill with 3 committed and 1 pending reads 4/5 and fills its ring to
                // 0.8.
                max = i >= 3 ? 5 : 10;

                talentButtonPoints[i].text = (originalValues[i] + additionalValues[i]).ToString() + "/" + max;

                if (radialProgress[i] != null)
                {
                    // Min keeps the fill at no more than 1 even if the stored total goes past the
                    // cap.
                    radialProgress[i].fillAmount = Mathf.Min(((float)getNewPointValue(i) / (float)max), 1);
                }
            }

        }

        if (indi != null)
        {
            indi.Refresh();
        }

        // The unlock rules below count committed plus pending points; the stat slots unlock once
        // that total reaches 2.
        if (talentButtonComponents[0] != null &&
           talentButtonComponents[1] != null &&
           talentButtonComponents[2] != null &&
           talentButtonSprites[0] != null &&
           talentButtonSprites[1] != null &&
           talentButtonSprites[2] != null)
        {
            if ((LeaderManager.Instance.GetLeaderUsedSkillpoints() + totalNewPointsUsing) >= 2)
            {
                setSkillStatus(0, true);
                setSkillStatus(1, true);
                setSkillStatus(2, true);
            }
            else
            {
                setSkillStatus(0, false);
                setSkillStatus(1, false);
                setSkillStatus(2, false);
            }
        }

        if (talentButtonComponents[3] != null &&
            talentButtonComponents[4] != null &&
            talentButtonSprites[3] != null &&
            talentButtonSprites[4] != null)
        {
            // The first active slot is always unlocked; the second unlocks when it already holds
            // points or when the total reaches 5.
            setSkillStatus(3, true);

            if (getNewPointValue(4) > 0)
            {
                setSkillStatus(4, true);
            }
            else
            {
                if ((LeaderManager.Instance.GetLeaderUsedSkillpoints() + totalNewPointsUsing) >= 5)
                {
                    setSkillStatus(4, true);
                }
                else
                {
                    setSkillStatus(4, false);
                }
            }
        }

        if (talentButtonComponents[5] != null &&
           talentButtonComponents[6] != null)
        {
            // The two passives exclude each other: once either holds points, only the one with
            // points stays unlocked, and passive 1 wins if it has any. With neither chosen, both
            // unlock at a total of 10.
            if (getNewPointValue(5) > 0 || getNewPointValue(6) > 0)
            {
                if (originalValues[5] + additionalValues[5] >= 1)
                {
                    setSkillStatus(5, true);
                    setSkillStatus(6, false);
                }
                else
                {
                    setSkillStatus(5, false);
                    setSkillStatus(6, true);
                }
            }
            else
            {
                if ((LeaderManager.Instance.GetLeaderUsedSkillpoints() + totalNewPointsUsing) >= 10)
                {
                    setSkillStatus(5, true);
                    setSkillStatus(6, true);
                }
                else
                {
                    setSkillStatus(5, false);
                    setSkillStatus(6, false);
                }
            }
        }
    }

    /// <summary>
    /// The locked look is half-transparent black text without an outline, a greyed icon, a hidden
    /// progress ring and the button flagged disabled; unlocking restores white outlined text and a
    /// green ring.
    /// </summary>
    private void setSkillStatus(int index, bool enabled)
    {
        if (talentButtonPoints[index] != null)
        {
            talentButtonPoints[index].color = !enabled ? (Color)new Vector4(0, 0, 0, 0.5f) : Color.white;
            talentButtonPoints[index].effectStyle = !enabled ? UILabel.Effect.None : UILabel.Effect.Outline8;
        }

        if (talentButtonNames[index] != null)
        {
            talentButtonNames[index].color = !enabled ? (Color)new Vector4(0, 0, 0, 0.5f) : Color.white;
            talentButtonNames[index].effectStyle = !enabled ? UILabel.Effect.None : UILabel.Effect.Outline8;
        }

        if (radialProgress[index] != null)
        {
            radialProgress[index].color = !enabled ? (Color)new Vector4(0, 0, 0, 0.5f) : Color.green;

        }

        if (talentButtons[index] != null)
        {
            talentButtons[index].disabled = !enabled;
        }

        if (radialProgress[index] != null)
        {
            NGUITools.SetActive(radialProgress[index].gameObject, enabled);
        }

        if (talentButtonSprites[index])
        {
            talentButtonSprites[index].color = !enabled ? (Color)new Vector4(0.5f, 0.5f, 0.5f, 0.5f) : Color.white;
        }
    }

    private void ResetPoints(GameObject obj)
    {
        // Returns without charging when one or fewer points are in use. Otherwise it checks the
        // skull balance against the reset price; when short, the dialog gets the shortfall, e.g. a
        // price of 50 with 30 skulls asks for 20.
        if (LeaderManager.Instance.GetLeaderUsedSkillpoints() <= 1)
        {
            return;
        }

        int leaderResetCost = LeaderManager.Instance.GetLeaderResetPrice;

        if (GameManager.Instance.GetSkullAmount() < leaderResetCost)
        {
            GUIManager.Instance.ShowNotEnoughSkullsDialog(leaderResetCost - GameManager.Instance.GetSkullAmount());
            return;
        }
        else
        {
            // On payment the counter is raised, the spend is reported as two events, and the
            // skulls are deducted before any points change.
            GameManager.Instance.leaderUpgradeCount++;

            EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.LeaderTalentReset, leaderResetCost, false, string.Empty, eBuildingType.NONE, -1, string.Empty));
            EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, leaderResetCost, "Reset leader points for " + LeaderManager.Instance.Leader.ToString()));

            GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - leaderResetCost);

            // The reset layout keeps one point in the first active slot and clears every other
            // slot.
            LeaderManager.Instance.Leader_Points_Hitpoints = 0;
            LeaderManager.Instance.Leader_Points_Damage = 0;
            LeaderManager.Instance.Leader_Points_Movement = 0;
            LeaderManager.Instance.Leader_Points_Active1 = 1;
            LeaderManager.Instance.Leader_Points_Active2 = 0;
            LeaderManager.Instance.Leader_Points_Passive1 = 0;
            LeaderManager.Instance.Leader_Points_Passive2 = 0;

            LeaderManager.Instance.LeaderLevelUp(LeaderManager.Instance.Leader_XPLevel);

            // The snapshot and pending arrays are rebuilt so the window matches the reset values;
            // any unapplied points are discarded.
            originalValues = new int[]{LeaderManager.Instance.Leader_Points_Hitpoints,
                    LeaderManager.Instance.Leader_Points_Damage,
                    LeaderManager.Instance.Leader_Points_Movement,
                    LeaderManager.Instance.Leader_Points_Active1,
                    LeaderManager.Instance.Leader_Points_Active2,
                    LeaderManager.Instance.Leader_Points_Passive1,
                    LeaderManager.Instance.Leader_Points_Passive2
            };

            additionalValues = new int[7];

            LeaderManager.Instance.SaveLeaderData();
            RefreshLeaderPartical(LeaderManager.Instance.Leader);

            RefreshText();
        }
    }


    /// <summary>
    /// Add a point to a talent at row/column
    /// 
    /// </summary>
    internal void SelectTalent(LeaderTalentGroup skill, TalentTypes type)
    {
        // Does nothing when no unspent points remain, counting pending ones; for example, 10
        // earned with 8 committed and 2 pending adds nothing.
        if (LeaderManager.Instance.Leader_Skillpoints <= totalNewPointsUsing + LeaderManager.Instance.GetLeaderUsedSkillpoints())
            return;

        int maxPts = 5;
        if (skill == LeaderTalentGroup.DAMAGE || skill == LeaderTalentGroup.HEALTH || skill == LeaderTalentGroup.SPEED)
        {
            maxPts = 10;
        }

        // The cap check uses the committed points LeaderManager reports for that slot plus the
        // pending ones; for example, HEALTH with 8 committed and 2 pending is at 10, so no point
        // is added and no redraw happens.
        if (additionalValues[(int)skill] + LeaderManager.Instance.GetLeaderUsedSkillpoints(skill) < maxPts)
        {
            additionalValues[(int)skill]++;
        }
        else
        {
            return;
        }

        RefreshText();
    }

    /// <summary>
    /// Committed plus pending points for a slot; indexes past the array return 0.
    /// </summary>
    private int getNewPointValue(int skill)
    {
        if (skill >= additionalValues.Length)
        {
            return 0;
        }

        return originalValues[skill] + additionalValues[skill];
    }


    internal void ApplyPoints(GameObject obj)
    {
        // Relies on the total cached by the last RefreshText; with nothing pending, nothing is
        // saved and no effect plays.
        if (totalNewPointsUsing == 0)
        {
            return;
        }

        // Pending points are added to LeaderManager in slot order and then cleared, and the
        // snapshot is reread from LeaderManager so both arrays match what gets saved.
        LeaderManager.Instance.Leader_Points_Hitpoints += additionalValues[0];
        LeaderManager.Instance.Leader_Points_Damage += additionalValues[1];
        LeaderManager.Instance.Leader_Points_Movement += additionalValues[2];
        LeaderManager.Instance.Leader_Points_Active1 += additionalValues[3];
        LeaderManager.Instance.Leader_Points_Active2 += additionalValues[4];
        LeaderManager.Instance.Leader_Points_Passive1 += additionalValues[5];
        LeaderManager.Instance.Leader_Points_Passive2 += additionalValues[6];

        for (int i = 0; i < additionalValues.Length; ++i)
        {
            additionalValues[i] = 0;
        }

        originalValues[0] = LeaderManager.Instance.Leader_Points_Hitpoints;
        originalValues[1] = LeaderManager.Instance.Leader_Points_Damage;
        originalValues[2] = LeaderManager.Instance.Leader_Points_Movement;
        originalValues[3] = LeaderManager.Instance.Leader_Points_Active1;
        originalValues[4] = LeaderManager.Instance.Leader_Points_Active2;
        originalValues[5] = LeaderManager.Instance.Leader_Points_Passive1;
        originalValues[6] = LeaderManager.Instance.Leader_Points_Passive2;

        LeaderManager.Instance.SaveLeaderData();

        RefreshLeaderPartical(LeaderManager.Instance.Leader);

        BroadcastLevelUpVFX();

        RefreshText();
    }


    /// <summary>
    /// The effect object is made on the first apply and kept for later applies; OnDestroy removes
    /// it together with this window.
    /// </summary>
    GameObject indi13xPLvlUp;
    ParticleSystem[] particles13xPLvlUp;
    private void BroadcastLevelUpVFX()
    {
        // Loads Particles/LeaderUpgradeParticle once, parents it under the GUI anchor when there
        // is one, and caches its particle systems. Every call then replays them and plays the
        // cheer animation on the leader image and the gain_level sound.
        if (!indi13xPLvlUp)
        {
            Object particle = Resources.Load("Particles/LeaderUpgradeParticle");

            GameObject prefab13xPLevel = Instantiate(particle) as GameObject;

            indi13xPLvlUp = prefab13xPLevel;
            
            if (GUIManager.Instance.uiAnchor)
            {
                indi13xPLvlUp.transform.parent = GUIManager.Instance.uiAnchor.transform;
            }

            particles13xPLvlUp = indi13xPLvlUp.GetComponentsInChildren<ParticleSystem>();
        }

        if (particles13xPLvlUp != null)
        {
            for (int i = 0; i < particles13xPLvlUp.Length; ++i)
            {
                ParticleSystem ps = particles13xPLvlUp[i];
                ps.Play();
            }
        }

        if (leaderImage)
        {
            leaderImage.OverrideRandomAnimation("Leaders_Lounge_UI_Cheer");
        }

        AudioManager.sharedInstance.PlaySound("gain_level", false);
    }

    /// <summary>
    /// Drops every pending point; RefreshText then recomputes the total and brings back the reset
    /// control.
    /// </summary>
    internal void Cancel()
    {

        for (int i = 0; i < additionalValues.Length; ++i)
        {
            additionalValues[i] = 0;
        }

        RefreshText();
    }
}
