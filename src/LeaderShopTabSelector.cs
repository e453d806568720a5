/*
 * Switches the leader shop between its four panels, keeping at most one active. On start with no
 * active leader, it jumps to the leader panel and hides the talents tab of the surrounding window.
 * Start fills the panel array and finds the tabs, and OnEnable later reselects the leader panel.
 */
using System;
using UnityEngine;

public class LeaderShopTabSelector : MonoBehaviour{
    /// <summary>
    /// Each enum value is an index in TabPanels: MAIN 0, LEADER 1, EQUIPMENT 2, EFFECTS 3.
    /// LeaderShopInfo is not in the array and is never toggled here.
    /// </summary>
    public enum ShopMenu{MAIN, LEADER, EQUIPMENT, EFFECTS}

    private Transform cachedTransform_ = null;
    private GameObject cachedGameObject_ = null;
    [NonSerialized]
    private GameObject[] TabPanels = new GameObject[4];
    public GameObject LeaderShopMain;
    public GameObject LeaderShopLeader;
    public GameObject LeaderShopEquipment;
    public GameObject LeaderShopEffects;
    public GameObject LeaderShopInfo;

    private UITabGroup  tabGroup            = null;
    private UITab       talentsTab          = null;
    private UITab       startTab            = null;
    private bool        isInitialized       = false;
    
    
    	// Public Properties
	public Transform cachedTransform {
		get {
			if (this.cachedTransform_ == null) this.cachedTransform_ = this.transform;
			return this.cachedTransform_;
		}
	}

	public GameObject cachedGameObject {
		get {
			if (this.cachedGameObject_ == null) this.cachedGameObject_ = this.gameObject;
			return this.cachedGameObject_;
		}
	}
    
    void Start () {
        
        if (GUIManager.Instance.GetCurrentInGameWindow() != null) {
            this.tabGroup = GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<UITabGroup>();
            if (this.tabGroup != null) {
                // The talents tab is the child named Tab2 of the window's tab group; the start tab
                // is the one on this object's parent.
                Transform talentTabTransform = this.tabGroup.cachedTransform.FindChild("Tab2");
                if (talentTabTransform != null) {
                    this.talentsTab = talentTabTransform.GetComponent<UITab>();
                }
                if (this.cachedTransform.parent != null) {
                    this.startTab = this.cachedTransform.parent.GetComponent<UITab>();
                }
            }
        }
        this.TabPanels[0] = this.LeaderShopMain;
        this.TabPanels[1] = this.LeaderShopLeader;
        this.TabPanels[2] = this.LeaderShopEquipment;
        this.TabPanels[3] = this.LeaderShopEffects;

        // With no leader, the start tab is selected and the talents tab stays hidden until
        // ShowTalents. If either tab was not found, no panel is selected at all.
        if (LeaderManager.Instance.Leader == UnitTypes.NONE) {
            if (this.startTab != null && this.talentsTab != null) {
                this.tabGroup.Select(( this.startTab ));
                this.tabGroup.Hide(( this.talentsTab ));
                this.SelectShopMenu(ShopMenu.LEADER);
            }
        }
        else {
            this.SelectShopMenu(ShopMenu.LEADER);
        }
        this.isInitialized = true;

    }

    /// <summary>
    /// Before Start has run this does nothing, because TabPanels is still empty.
    /// </summary>
    void OnEnable() {
        if (this.isInitialized)
            this.SelectShopMenu(ShopMenu.LEADER);
    }

    public void SelectShopMenu(ShopMenu shopMenu) {
        int newTabIndex = (int)shopMenu;
        // For LEADER, index 1 becomes active and the others inactive. Null slots, and panels
        // already in the wanted state, are left alone.
        for (int i = 0; i < 4; i++) {
            GameObject go = this.TabPanels[i];
            if ((go) == null)
                continue;
            bool shouldBeActive = (( i == newTabIndex ));
            if (NGUITools.GetActive(go) != shouldBeActive)
                NGUITools.SetActive(go, ( shouldBeActive ));
        }

    }

    public void ShowTalents() {
        if (this.talentsTab) {
            if(this.tabGroup != null)
                this.tabGroup.Show(( this.talentsTab ));
        }
    }
}
