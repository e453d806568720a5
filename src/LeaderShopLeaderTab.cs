/*
 * Drives the leader tab of the leader shop. It shows one chosen leader's talents, header, XP and
 * respawn bars, stats, description and 3D portrait, and lets the player unlock that leader with
 * skulls, make it the active leader, or pick it as the starter when none is active. OnEnable
 * registers the static instance and runs a one-time InitializeComponents, which wires the buttons,
 * snapshots the point values and sets up the portrait renderer. OnEnableInternal then redraws
 * everything from selectedLeader and LeaderManager state, and every action here changes that state
 * and calls it again. An active leader of NONE marks the first-time choice throughout.
 */
using System.Linq;
using UnityEngine;

public class LeaderShopLeaderTab : LeaderStatsBase
{
    /// <summary>
    /// Set to this tab on every enable. OnDestroy clears it, and destroys the portrait generator,
    /// only while it still points at this tab, so a newer tab keeps both.
    /// </summary>
    public  static LeaderShopLeaderTab instance     = null;

    // Private fields    
    private bool                isInitialized       = false;

    //Public Properties
    public  UnitTypes           selectedLeader      = UnitTypes.NONE;
    public  GameObject          switchButton        = null;
    public  GameObject          selectButton        = null;
    public  GameObject          unlockContainer     = null;
    public  GameObject          unlockButton        = null;
    public  GameObject          backButton          = null;
    public  UILabel             leaderHeader        = null;
    public  UILabel             leaderDescription   = null;
    public  UILabel             applyLeaderLabel    = null;
    public  UILabel             unlockPriceLabel    = null;
    public  UILabel             selectLeaderLabel   = null;
    public  UILabel             freeLabel           = null;
    public  UISprite            switchBG            = null;
    /// <summary>
    /// Null slots are skipped wherever the array is walked.
    /// </summary>
    public  ChooseLeaderButton[] leaderSelectionButtons = new ChooseLeaderButton[8];
    public  UISprite[]          talentSprites       = new UISprite[4];
    /// <summary>
    /// InitializeComponents gives each button its press handler and a reference back to this tab
    /// once; OnEnableInternal gives it the shown leader's talent from the same slot, 0 to 3.
    /// </summary>
    public  LeaderTooltipButton[] talentButtons = new LeaderTooltipButton[4];
    public  LeaderStatsIndicator statsIND           = null;
    public  LeaderTalentIndicator talentIND = null;
    public  UIScrollView        textScrollView      = null;
    public  GameObject          textPanel           = null;
    
    public XPBar xpbar;
    public LeaderRessurectionBar liveBar;

    // Private Fields
    internal    bool                showSwitchFlag  = false;
    
    /// <summary>
    /// One-time setup; the flag makes the repeat calls from OnEnable and OnEnableInternal return at
    /// once.
    /// </summary>
    void InitializeComponents() {
        if (this.isInitialized)
            return;
        isInitialized = true;
        if (unlockButton) UIEventListener.Get(unlockButton).onClick += UnlockLeader;
        if (switchButton) UIEventListener.Get(switchButton).onClick += SetLeader;
        if (selectButton) UIEventListener.Get(selectButton).onClick += ChooseStarter;
        NGUITools.SetActive(backButton, false);
        // With no active leader yet, the first leader is shown instead and a tutorial tip asks the
        // player to pick one.
        this.selectedLeader = LeaderManager.Instance.Leader;
        if (this.selectedLeader == UnitTypes.NONE) {
            this.selectedLeader = UnitTypes.LEADER_WALKER_LE_PLANC;
            this.showSwitchFlag = true;
            TutorialsManager.Instance.ShowTutorialGuide(Language.Get("TIP_SELECT_LEADER_02", "Tutorial"));
        }
        selectLeaderLabel.text = Language.Get("UI_SELECT", "Text").ToUpper();
        for (int i = 0; i < leaderSelectionButtons.Length; i++) {
            if (leaderSelectionButtons[i] != null)
                leaderSelectionButtons[i].background.spriteName = UnitManager.Instance.UnitIconTexture(leaderSelectionButtons[i].leaderType);
        }
        // Snapshot of the active leader's points in the order hitpoints, damage, movement, two
        // active slots, two passive slots; additionalValues is a parallel array of seven zeros.
        originalValues = new int[] {
            LeaderManager.Instance.Leader_Points_Hitpoints,
            LeaderManager.Instance.Leader_Points_Damage,
            LeaderManager.Instance.Leader_Points_Movement,
            LeaderManager.Instance.Leader_Points_Active1,
            LeaderManager.Instance.Leader_Points_Active2,
            LeaderManager.Instance.Leader_Points_Passive1,
            LeaderManager.Instance.Leader_Points_Passive2
        };
        additionalValues = new int[7];
        foreach (var talentButton in talentButtons) {
            UIEventListener.Get(talentButton.gameObject).onPress += talentButton.HandleEvent;
            talentButton.leaderShopLeaderTab = this;
        }
        // Reuses a portrait generator already in the scene, or else instantiates the prefab at
        // 10000 on each axis. Either way it shows the selected leader on a background of 74, 77,
        // 74 with zero alpha.
        leaderImage = GameObject.FindObjectOfType<GameObjectImageGenerator>();
        if (leaderImage) {
            leaderImage.BackgroundColor = new Color(74 / 255f, 77 / 255f, 74 / 255f, 0);
            leaderImage.SetLeaderLoungeUnit(selectedLeader);
        }
        else {
            Object old = Resources.Load("GUI/GameObjectImage");
            if (old) {
                GameObject newTex = (GameObject) Instantiate(old, new Vector3(10000, 10000, 10000), Quaternion.identity);
                leaderImage = newTex.GetComponent<GameObjectImageGenerator>();
                if (leaderImage) {
                    leaderImage.BackgroundColor = new Color(74 / 255f, 77 / 255f, 74 / 255f, 0);
                    leaderImage.SetLeaderLoungeUnit(selectedLeader);
                }
            }
            else
                Debug.LogError("Missing GameObjectImage generator texture!");
        }
        // The camera view found under the parent is pointed at the generator's camera, so the
        // rendered leader appears in the tab.
        if (leaderImage) {
            if (Leader3DImage == null)
                Leader3DImage = this.transform.parent.GetComponentInChildren<EnableBuildingCamera>();
            if (Leader3DImage) {
                Leader3DImage.buildingCamera = leaderImage.rtsCamera;
                Leader3DImage.EnableMoving(0.5f);
            }
        }
    }

    void OnDestroy() {
        if (LeaderShopLeaderTab.instance == this) {
            LeaderShopLeaderTab.instance = null;
            if (leaderImage)
                Destroy(leaderImage.gameObject);
        }
    }

    /// <summary>
    /// Each time the tab is shown it becomes the instance and is fully redrawn.
    /// </summary>
    void OnEnable() {
        LeaderShopLeaderTab.instance = this;
        this.InitializeComponents();
        this.OnEnableInternal();
    }
    
    /// <summary>
    /// Redraws the tab for selectedLeader. The per-leader panels are filled only when a leader is
    /// selected, while the buttons below always follow the buy state and the active leader.
    /// </summary>
    void OnEnableInternal() {
        this.InitializeComponents();
        if (this.selectedLeader != UnitTypes.NONE) {
            // Each of the four talent icons and tooltip buttons shows the talent in the same slot
            // of the shown leader.
            if (talentSprites[0])
                talentSprites[0].spriteName = GetTalentIconName(LeaderManager.Instance.TalentByUnit(this.selectedLeader, 0));
            if (talentSprites[1])
                talentSprites[1].spriteName = GetTalentIconName(LeaderManager.Instance.TalentByUnit(this.selectedLeader, 1));
            if (talentSprites[2])
                talentSprites[2].spriteName = GetTalentIconName(LeaderManager.Instance.TalentByUnit(this.selectedLeader, 2));
            if (talentSprites[3])
                talentSprites[3].spriteName = GetTalentIconName(LeaderManager.Instance.TalentByUnit(this.selectedLeader, 3));
            if (talentButtons[0])
                talentButtons[0].talent = ( LeaderManager.Instance.TalentByUnit(this.selectedLeader, 0) );
            if (talentButtons[1])
                talentButtons[1].talent = ( LeaderManager.Instance.TalentByUnit(this.selectedLeader, 1) );
            if (talentButtons[2])
                talentButtons[2].talent = ( LeaderManager.Instance.TalentByUnit(this.selectedLeader, 2) );
            if (talentButtons[3])
                talentButtons[3].talent = ( LeaderManager.Instance.TalentByUnit(this.selectedLeader, 3) );
            leaderHeader.text = Language.Get(this.selectedLeader.ToString(), "Text");
            this.xpbar.Refresh(this.selectedLeader);
            this.liveBar.Refresh(this.selectedLeader);
            if (this.statsIND != null)
                this.statsIND.Refresh(this.selectedLeader);
            leaderDescription.text = GetLeaderDescription(this.selectedLeader);
            textScrollView.ResetPosition();
            base.RefreshLeaderPartical(this.selectedLeader);

        }

        int i = 0;
        for (i = 0; i < this.leaderSelectionButtons.Length; i++) {
            if (this.leaderSelectionButtons[i] != null) this.leaderSelectionButtons[i].Refresh();
        }
        
        // With no active leader the state is forced to COMINGSOON, which hides the unlock
        // container; a LOCKED leader during the first choice therefore shows only the select
        // button.
        BuyStates state = LeaderManager.Instance.GetLeaderState(this.selectedLeader);
        if (LeaderManager.Instance.Leader == UnitTypes.NONE)
            state = BuyStates.COMINGSOON;
        if (state == BuyStates.LOCKED) {
            NGUITools.SetActive(this.unlockContainer, true);
            if (unlockPriceLabel){
                int unlockPrice = LeaderManager.Instance.GetLeaderUnlockPrice(this.selectedLeader);
                // A price above zero is shown as a number. Zero or less shows the free text with a
                // scale tween that bounces between 1 and 1.25 over one second.
                if (unlockPrice > 0) {
                    unlockPriceLabel.text = unlockPrice.ToString();
                }
                else {
                    unlockPriceLabel.text = Language.Get("LEADER_SELECT_FREE", "Text");
                    TweenScale effect = unlockPriceLabel.cachedGameObject.AddComponent<TweenScale>();
                    effect.@from = new Vector3(1f, 1f, 1f);
                    effect.to = new Vector3(1.25f, 1.25f, 1.25f);
                    effect.duration = 1f;
                    effect.style = UITweener.Style.PingPong;
                    effect.method = UITweener.Method.BounceOut;
                    effect.ResetToBeginning();
                    effect.enabled = true;
                    effect.PlayForward();
                }
            }
        }
        else {
            NGUITools.SetActive(this.unlockContainer, false);
        }

        // Switching is offered only for a leader that is not locked, and only once an active
        // leader exists.
        if (this.switchButton != null) {
            if (state == BuyStates.LOCKED || LeaderManager.Instance.Leader == UnitTypes.NONE) { NGUITools.SetActive(this.switchButton, false); }
            else { 
                NGUITools.SetActive(this.switchButton, true);
            }
        }
        if (this.selectButton != null) {
            if (LeaderManager.Instance.Leader == UnitTypes.NONE) { NGUITools.SetActive(this.selectButton, true); }
            else { NGUITools.SetActive(this.selectButton, false); }
        }
        // If the shown leader is already active, the button reads as selected and is greyed and
        // disabled. With no active leader the label is left as it was.
        if (this.applyLeaderLabel != null) {
            if (LeaderManager.Instance.Leader == this.selectedLeader) {
                this.applyLeaderLabel.text = Language.Get("UI_SELECTED", "Text").ToUpper();
                this.switchBG.color = Color.grey;
                this.switchButton.GetComponent<UIButton>().isEnabled = false;
            }
            else if (LeaderManager.Instance.Leader != UnitTypes.NONE) {
                this.applyLeaderLabel.text = Language.Get("UI_SWITCH", "Text").ToUpper();
                this.switchBG.color = Color.white;
                this.switchButton.GetComponent<UIButton>().isEnabled = true;
            }
        }
    }

    /// <summary>
    /// Shows the given leader: selects it and rebuilds the tab.
    /// </summary>
    internal void RefreshLeaderModel(UnitTypes selectedLeader) {
        // This scroll reset also covers NONE, where the redraw skips it.
        this.selectedLeader = selectedLeader;
        textScrollView.ResetPosition();
        this.OnEnableInternal();
    }
    
    /// <summary>
    /// Makes the shown leader the active one and updates the talent indicator before redrawing.
    /// </summary>
    public void SetLeader(GameObject go) {
        LeaderManager.Instance.Leader = selectedLeader;
        talentIND.UpdateIndicator();
        this.OnEnableInternal();
    }
    

    public void UnlockLeader(GameObject go) {
        // If the skulls fall short, the dialog gets the shortfall and nothing is bought; for
        // example, a price of 50 with 30 skulls passes 20.
        if (GameManager.Instance.GetSkullAmount() < LeaderManager.Instance.GetLeaderUnlockPrice(( this.selectedLeader ))) {
            GUIManager.Instance.ShowNotEnoughSkullsDialog(LeaderManager.Instance.GetLeaderUnlockPrice(( this.selectedLeader )) - GameManager.Instance.GetSkullAmount());
            return;
        }

        // A free leader token held for this leader is used up by the purchase.
        if (OffersManager.Instance.HasFreeLeaderToken(selectedLeader))
            OffersManager.Instance.RemoveFreeLeaderToken(selectedLeader);

        LeaderManager.Instance.SetLeaderState(( this.selectedLeader ), BuyStates.BOUGHT);
        // A bought leader has the skill points of its level, as a loaded one gets them.
        LeaderManager.Instance.SetLeaderData(LeaderManager.Instance.GetLevelByExp(LeaderManager.Instance.GetXP(this.selectedLeader)), this.selectedLeader);
        // The new state and data are saved before the leader is made active and the skulls are
        // taken.
        LeaderManager.Instance.SaveLeaderData();
        int leader_skullPrice = LeaderManager.Instance.GetLeaderUnlockPrice(selectedLeader);
        LeaderManager.Instance.Leader = selectedLeader;
        talentIND.UpdateIndicator();
        // Two events record the spend, then leader_skullPrice is subtracted from the skull total.
        EventManager.Instance.AddEvent(PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.LeaderPurchase, leader_skullPrice, false, this.selectedLeader.ToString(), eBuildingType.NONE, -1, string.Empty));
        EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, LeaderManager.Instance.GetLeaderUnlockPrice(( this.selectedLeader )), "Unlock leader " + this.selectedLeader.ToString()));
        GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - leader_skullPrice);
        this.OnEnableInternal();
    }

    /// <summary>
    /// Starter choice when no leader is active: every other leader on the selection buttons is
    /// locked, the shown one is bought and given the data for its level, and it becomes active.
    /// </summary>
    public void ChooseStarter(GameObject go) {
        for (int i = 0; i < this.leaderSelectionButtons.Length; i++) {
            if (this.leaderSelectionButtons[i] != null && this.leaderSelectionButtons[i].leaderType != this.selectedLeader) {
                LeaderManager.Instance.SetLeaderState(( this.leaderSelectionButtons[i].leaderType ), BuyStates.LOCKED);
            }
        }
        LeaderManager.Instance.SetLeaderState(( this.selectedLeader ), BuyStates.BOUGHT);
        LeaderManager.Instance.SetLeaderData(LeaderManager.Instance.GetLevelByExp(LeaderManager.Instance.GetXP(this.selectedLeader)), this.selectedLeader);
        LeaderManager.Instance.Leader = this.selectedLeader;
        // The parent tab selector, if present, then reveals the talents tab that it hid in Start.
        LeaderShopTabSelector tabParent = this.transform.parent.GetComponent<LeaderShopTabSelector>();
        if (tabParent)
            tabParent.ShowTalents();
        NGUITools.SetActive(this.selectButton, false);
        this.OnEnableInternal();
    }
}
