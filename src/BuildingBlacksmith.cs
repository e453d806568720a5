/*
 * Blacksmith building that shows a floating hint above itself while any card can be upgraded, and
 * opens the blacksmith panel when selected. In the player's own stronghold, Start subscribes
 * UpdateIndicator to card, rum and gold change events. UpdateIndicator decides whether the hint is
 * wanted and creates it on demand, while LateUpdate keeps it positioned or hidden each frame.
 * OnDestroy destroys the hint and unsubscribes.
 */
using UnityEngine;
using System;

public class BuildingBlacksmith : Building
{

    public UnityEngine.Object upgradeIndicatorPrefab;
    protected bool showUpgradeIndicator;

    /// <summary>
    /// Card upgrades are blocked while the blacksmith itself is being upgraded.
    /// </summary>
    public override bool CanUpgradeCards()
    {
        return (!m_bUpgrading);
    }

    public override void Start()
    {
        base.Start();

        if (GameManager.Instance)
        {
            if (GameManager.Instance.IsInPlayerStronghold())
            {
                CardManager.OnPlayerCardsChanged += UpdateIndicator;
                GameManager.onRumChanged += UpdateIndicator;
                GameManager.onGoldChanged += UpdateIndicator;
                UpdateIndicator();
            }
        }
    }

    public override void OnDestroy()
    {
        if (buildingIndicator)
        {
            Destroy(buildingIndicator);
        }

        base.OnDestroy();
        // Unsubscribing is unconditional; removing a handler that was never added is a no-op for
        // C# events, so instances created outside the stronghold are covered too.
        CardManager.OnPlayerCardsChanged -= UpdateIndicator;
        GameManager.onRumChanged -= UpdateIndicator;
        GameManager.onGoldChanged -= UpdateIndicator;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        /* check if we need to show upgrade hint indicator */
        if (showUpgradeIndicator)
        {
            // update
            if (buildingIndicator)
            {
                // The hint is hidden while the building is being moved or upgraded; otherwise it
                // follows a point 3 units above the building, converted to screen space.
                if (BuildingManager.Instance.IsBuildingBeingMoved(this) || Upgrading)
                {
                    if (NGUITools.GetActive(buildingIndicator))
                    {
                        NGUITools.SetActive(buildingIndicator, false);
                    }
                }
                else
                {
                    if (!NGUITools.GetActive(buildingIndicator))
                    {
                        NGUITools.SetActive(buildingIndicator, true);
                    }

                    buildingIndicator.transform.localPosition = ToolKit.GetPositionOnScreen(cachedTransform.position + (Vector3.up * 3f));
                }
            }
        }
    }

    private void UpdateIndicator()
    {
        // this == null catches a Unity object that was already destroyed but is still reached
        // through a static event.
        if (this == null || upgradeIndicatorPrefab == null)
        {
            return;
        }

        if (!GameManager.Instance || !GameManager.Instance.IsInPlayerStronghold())
        {
            return;
        }

        /* Waiting for some tutorial already? Don't even try! */
        if (TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            return;
        }

        if (CardManager.IsAnyCardUpgradeable())
        {
            if (buildingIndicator == null)
            {
                // AddBuildingIndicator is expected to assign buildingIndicator, which the next line
                // dereferences.
                GUIManager.Instance.AddBuildingIndicator(this, ref upgradeIndicatorPrefab, true);
                buildingIndicator.transform.localPosition = ToolKit.GetPositionOnScreen(cachedTransform.position + Vector3.up * 3f);
            }

            if (!NGUITools.GetActive(buildingIndicator))
            {
                NGUITools.SetActive(buildingIndicator, true);
            }

            showUpgradeIndicator = true;
        }
        else
        {
            // showUpgradeIndicator is the flag LateUpdate checks before it repositions the hint.
            if (NGUITools.GetActive(buildingIndicator))
            {
                NGUITools.SetActive(buildingIndicator, false);
            }

            showUpgradeIndicator = false;
        }
    }

    public override void PlayInstaFinishParticles()
    {
        if (ConstructionFinishedEffect)
        {
            ObjectPoolManager.CreatePooledParticle(ConstructionFinishedEffect, cachedTransform.position, Quaternion.identity, 1f);
        }
    }

    public override BuildingPanel OpenBuildingPanel(int eventType = -1)
    {
        // Any explicit event type defers to the base panel; only the default -1 marks this
        // building as active and opens the blacksmith container.
        if (eventType != -1)
            return base.OpenBuildingPanel(eventType);

        if (BuildingManager.Instance)
        {
            BuildingManager.Instance.activeBuilding = cachedGameObject;
        }

        UIPanel panel = (GUIManager.Instance == null) ? null : GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.BLACKSMITH, true);
        return null;
    }
}
