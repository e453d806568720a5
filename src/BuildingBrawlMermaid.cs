/*
 * Statue building that signals brawl availability with a pulsing screen-space indicator and polls
 * brawl timing. Start sets its level and collision depending on whether the stronghold is the
 * player's own, and may queue ShowBrawlIndicatorAfterDelay. Update checks fast-forward and brawl
 * query timing every frame and, every two seconds, shows the indicator when the conditions hold;
 * LateUpdate keeps the indicator over the statue. The indicator object comes from GUIManager, so
 * hiding, disabling or destroying the statue asks GUIManager to hide it and drops the local
 * reference.
 */
using UnityEngine;
using System.Collections;


public class BuildingBrawlMermaid: Building
{
    private GameObject BrawlIndicatorGo;
    public float BrawlIndicatorHeight = 5.5f;
    public int statueLevel = 1;

    private MermaidParticles mermaidFlashing;

    private float checkTimer;

    private float ffwTimer;

    public bool brawlIndicatorVisible()
    {
        return BrawlIndicatorGo != null && BrawlIndicatorGo.activeSelf;
    }

    /// <summary>
    /// Overrides the setup with nothing, so no construction visualizer plane is prepared for this
    /// building.
    /// </summary>
    protected override void InitConstructionVisualizerPlane()
    {
        //don't, we don't have one
    }

    public override void Start()
    {
        base.Start();
        if (GUIManager.Instance)
        {
            GUIManager.Instance.HideBrawlIndicator();
        }
        position = cachedTransform.position;
        buildable = true;
        if (GameManager.Instance && GameManager.Instance.IsInPlayerStronghold())
        {
            //we are in player's stronghold - set statue level to his lighthouse's level + 1
            Level = GameManager.Instance.GetLighthouseLevel() + 1;
            friendBuilding = false;
        }
        else
        {
            //disable *any* collision for the friend version
            cachedCollider.enabled = false;
            friendBuilding = true;
        }
        // The lighthouse_just_built flag makes the indicator appear once the HUD exists; the
        // coroutine checks the flag again after waiting, because it may have been cleared in the
        // meantime.
        if (LocalDB.HasKey("lighthouse_just_built"))
        {
            StartCoroutine(ShowBrawlIndicatorAfterDelay());
        }
    }

    public void Init()
    {
        // With the default statueLevel of 1, this gives Level 2.
        Level = statueLevel+1;
        mermaidFlashing = gameObject.transform.GetComponentInChildren<MermaidParticles>();
    }

    private IEnumerator ShowBrawlIndicatorAfterDelay()
    {
        // Waits one frame at a time until HUDPanel.instance is set.
        while (HUDPanel.instance == null)
        {
            yield return null;
        }

        if (LocalDB.HasKey("lighthouse_just_built"))
        {
            ShowBrawlIndicator(true);
        }
    }

    /// <summary>
    /// Always false, so attacks never target the statue.
    /// </summary>
    public override bool Attackable(bool forceAttackAllBuildings = false)
    {
        return false;
    }

    protected override void Update()
    {
        if (GameManager.Instance == null)
        {
            return;
        }

        /* check ffw */
        if (NetworkManager.m_Initialized && NetworkManager.GetCurrentUTCTime() >= GameManager.Instance.JailFreeTime())
        {
            // Once the jail-free time has passed, there are two cases. If no later brawl time is
            // set (MaxValue, or not after the jail-free time), fast-forward is switched off at
            // most once every 60 unscaled seconds, starting on the first such frame because
            // ffwTimer starts at 0. Otherwise, once that brawl time is reached, the next brawl
            // query is requested on each frame the condition holds.
            if (GameManager.Instance.GetWsfTime() == System.DateTime.MaxValue || GameManager.Instance.GetWsfTime() <= GameManager.Instance.JailFreeTime())
            {
                // ffw is at the default setting so do not apply
                if (ffwTimer <= 0f)
                {
                    //set ffw to FALSE
                    GameManager.Instance.SetFFW(false);
                    ffwTimer = 60f;
                }

                ffwTimer -= Time.unscaledDeltaTime;
            }
            else if (NetworkManager.GetCurrentUTCTime() >= GameManager.Instance.GetWsfTime())
            {
                GameManager.Instance.DoNextBrawlQuery();
            }
        }

        // we need to show the lighthouse flash and brawl indicator
        checkTimer += Time.deltaTime;
        // The indicator conditions are checked only after more than 2 seconds of scaled time have
        // built up, and then the timer restarts.
        if (checkTimer > 2)
        {
            if (!brawlIndicatorVisible() && GameManager.Instance.GetPvPEnergy() > 0 && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && BuildingManager.Instance.HasLighthouse() && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            {
                ShowBrawlIndicator(true);
            }
            checkTimer = 0;
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        UpdateBrawlIndicator();
    }

    private void UpdateBrawlIndicator()
    {
        if (brawlIndicatorVisible())
        {
            Vector3 position = cachedTransform.position;
            Vector3 newPosition = ToolKit.GetPositionOnScreen(position + new Vector3(0, BrawlIndicatorHeight, 0));
            // Placed BrawlIndicatorHeight units (5.5 by default) above the statue in screen space,
            // with z zeroed.
            BrawlIndicatorGo.transform.localPosition = new Vector3(newPosition.x, newPosition.y, 0);
        }
    }

    internal void ShowBrawlIndicator(bool show)
    {
        // Acts only in the player's own stronghold; elsewhere both showing and hiding are ignored.
        if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
        {
            return;
        }


        if (show)
        {
            if (BrawlIndicatorGo == null)
            {
                BrawlIndicatorGo = GUIManager.Instance.AddBrawlIndicator();
            }

            if (BrawlIndicatorGo)
            {
                BrawlIndicatorGo.GetComponent<BrawlIndicator>().Building = this;
                NGUITools.SetActive(BrawlIndicatorGo, true);
                UpdateBrawlIndicator();

                TweenScale tween = null;
                {
                    tween = BrawlIndicatorGo.GetComponent<TweenScale>();
                    if (tween == null)
                    {
                        tween = BrawlIndicatorGo.AddComponent<TweenScale>();
                    }

                    if (tween != null)
                    {
                        // Pulses between 85% and 125% scale, back and forth over one-second legs,
                        // after a random start delay of 0.5 to 1 second.
                        tween.from = new Vector3(0.85f, 0.85f, 0.85f);
                        tween.to = new Vector3(1.25f, 1.25f, 1.25f);
                        tween.duration = 1f;
                        tween.style = UITweener.Style.PingPong;
                        tween.method = UITweener.Method.BounceOut;
                        tween.ResetToBeginning();
                        tween.enabled = true;
                        tween.delay = Random.Range(0.5f, 1.0f);
                    }
                }
            }

            if (mermaidFlashing == null)
            {
                mermaidFlashing = gameObject.transform.GetComponentInChildren<MermaidParticles>();
            }

            if (mermaidFlashing && GameManager.Instance.GetLighthouseLevel() > GameManager.Instance.GetLighthouseLevel())
            {
                mermaidFlashing.ShowFlash();
            }
        }
        else
        {
            GUIManager.Instance.HideBrawlIndicator();
            // Dropping the reference makes the next show request a fresh indicator from
            // GUIManager.
            BrawlIndicatorGo = null;
            if (mermaidFlashing)
            {
                mermaidFlashing.HideFlash();
            }
        }
    }

    public override void OnDestroy()
    {
        if (GUIManager.Instance)
        {
            GUIManager.Instance.HideBrawlIndicator();
        }
        BrawlIndicatorGo = null;
        base.OnDestroy();
    }

    /// <summary>
    /// Disabling hides the indicator the same way destruction does, so it does not stay on screen
    /// while its building is inactive.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        if (GUIManager.Instance)
        {
            GUIManager.Instance.HideBrawlIndicator();
        }
        BrawlIndicatorGo = null;
    }
}
