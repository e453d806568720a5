using System;
using UnityEngine;

/// <summary>
/// Fills a bar and a countdown label while the selected leader waits to respawn, and hides them
/// once the wait is over.
/// </summary>
public class LeaderRessurectionBar : MonoBehaviour {
    public GameObject container;
    public UISprite Bar;
    public UILabel Label;
    public UITexture LeaderImage;
    private UnitTypes leaderType;
    private float maxValue = 1f;
    private bool isInitialized = false;

    public UnitTypes LeaderType {
        get { return leaderType; }
    }

    void Start() {
        // Subscribed in Start and removed in OnDestroy, so a destroyed bar is never called back by
        // LeaderManager.
        LeaderManager.onLeaderChanged += Refresh;
        Refresh();
    }

    void OnDestroy() {
        LeaderManager.onLeaderChanged -= Refresh;
    }

    public void Refresh() {
        this.Refresh(LeaderManager.Instance.Leader);
    }

    /// <summary>
    /// Clears the bar; while the leader waits to respawn, the container shows and the portrait is
    /// greyed, and Update counts the time down.
    /// </summary>
    public void Refresh(UnitTypes type) {
        leaderType = type;
        if (Bar != null) {
            Bar.fillAmount = 0;
        }
        bool respawning = type != UnitTypes.NONE && LeaderManager.Instance.LeaderTimespanToRespawn(type) > TimeSpan.Zero;
        NGUITools.SetActive(container, respawning);
        LeaderImage.color = respawning ? Color.grey : new Color(1f, 1f, 1f, 1f);
        this.isInitialized = respawning;
    }

    public void Update() {
        if (!this.isInitialized)
            return;

        float now;
        TimeSpan timeToRespawn = LeaderManager.Instance.LeaderTimespanToRespawn(leaderType);
        float remainingSeconds = (float)timeToRespawn.TotalSeconds;
        // Once the respawn time has run out the container is hidden, and the portrait is reset to
        // white only while some leader is chosen.
        if (remainingSeconds <= 0) {
            NGUITools.SetActive(container, false);
            if (LeaderManager.Instance.Leader != UnitTypes.NONE)
                LeaderImage.color = Color.white;
            return;
        }
        remainingSeconds = Mathf.Max(remainingSeconds, 0);
        // The fill assumes a 600 second respawn window, so 150 seconds left gives 1 - 150/600 =
        // 0.75.
        now = 1 - (remainingSeconds / 600f);
        if (now > 1f) now = 1f;
        string percentText = ToolKit.GetTimeAsString(timeToRespawn);
        if (maxValue > 0) {
            // With maxValue at 1 the fill is unchanged. The clamps keep it within 0..1 if maxValue
            // is ever set below 1.
            now /= maxValue;
            if (now > 1f) now = 1f;
            if (now < 0f) now = 0f;
            if (Bar != null) Bar.fillAmount = now;
        }
        if (Label != null) Label.text = percentText;
    }

    public void Reset() {
        if (Bar != null) Bar.fillAmount = 0;
        if (Label != null) Label.text = string.Empty;
    }
}
