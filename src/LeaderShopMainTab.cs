/*
 * Shows the active leader's summary in the main shop tab. The first enable swaps the placeholder
 * child Stats_InsertHere for an instance of the LeaderStats prefab, placed at its position and
 * under its parent, keeps that instance's stats indicator, and snapshots seven point values. Every
 * enable then refreshes the leader particle effect, the stats indicator and the XP bar.
 */
using System;
using UnityEngine;

public class LeaderShopMainTab : LeaderStatsBase{
    
    // Private fields    
    private bool                isInitialized       = false;

    // Private Fields
    private  LeaderStatsIndicator   statsIND            = null;

    public XPBar xpbar;
    
    void InitializeComponents() {
        if (this.isInitialized)
            return;
        isInitialized = true;
        // If the prefab or the placeholder is missing, statsIND stays null and the stats refresh
        // is skipped.
        Transform t = this.cachedTransform.FindChild("Stats_InsertHere");
        UnityEngine.Object old = Resources.Load("GUI/Bars/LeaderStats");
        if (old) {
            if (t) {
                GameObject statsBar = (GameObject)GameObject.Instantiate(old, t.transform.position, Quaternion.identity);
                this.statsIND = statsBar.GetComponent<LeaderStatsIndicator>();
                statsBar.transform.parent = t.parent;
                statsBar.transform.localScale = Vector3.one;
                GameObject.Destroy(t.gameObject);
            }
        }
        originalValues = new int[]{
            LeaderManager.Instance.Leader_Points_Hitpoints,
            LeaderManager.Instance.Leader_Points_Damage,
            LeaderManager.Instance.Leader_Points_Movement,
            LeaderManager.Instance.Leader_Points_Active1,
            LeaderManager.Instance.Leader_Points_Active2,
            LeaderManager.Instance.Leader_Points_Passive1,
            LeaderManager.Instance.Leader_Points_Passive2
        };
        // Seven zeros that match originalValues slot by slot.
        additionalValues = new int[7];
    }
    
    void OnEnable() {
        this.InitializeComponents();
        this.OnEnableInternal();
    }
    
    void OnEnableInternal() {
        this.InitializeComponents();
        this.RefreshLeaderPartical(LeaderManager.Instance.Leader);
        if (this.statsIND != null)
            this.statsIND.Refresh();
        if (this.xpbar != null)
            this.xpbar.Refresh();
    }
}
