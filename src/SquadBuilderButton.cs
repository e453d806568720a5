/*
 * Links one battle card to a SquadBuilder. Init records the card's distinct unit types and has the
 * builder pool units for them; OnPush makes this card's units the builder's plan and waits on
 * onSquadSpawned for the resulting squad; Deactivate and OnReset clear the plan. The static
 * onReset and SquadRemoved subscriptions made in Init are dropped in OnDestroy, and once the
 * tracked squad dies the card is marked dead.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class SquadBuilderButton : MonoBehaviour
{
    public SquadBuilder m_SquadBuilder;

    private bool isLeader = false;

    public Squad m_Squad;

    public int m_SquadIndex = 0;

    [HideInInspector]
    private ObscuredInt m_SquadMemberAmount;

    internal BattleCardButton m_CardButton;

    /// <summary>
    /// Counts distinct unit types, not pooled soldiers.
    /// </summary>
    public int AvailableCount => m_SquadMembers.Count;

    private List<UnitTypes> m_SquadMembers = new List<UnitTypes>();

    /// <summary>
    /// Duplicates are dropped, so [A, A, B] stores [A, B]; how many copies of each are pooled is
    /// decided by the builder from the card data. Without a builder, Init returns before
    /// subscribing or pooling.
    /// </summary>
    public void Init(SquadBuilder rootBuilder, List<UnitTypes> unitMembers = null)
    {
        m_SquadMembers.Clear();
        if (null != unitMembers) {
            for(var i = 0; i < unitMembers.Count; i++) {
                var unitType = unitMembers[i];
                if (m_SquadMembers.Contains(unitType)) {
                    continue;
                }
                m_SquadMembers.Add(unitType);
            }
        }

        if (null != m_CardButton) {
            isLeader = m_CardButton.GetCardType() == eCardType.LEADER;
        }
        if (rootBuilder) {
            m_SquadBuilder = rootBuilder;
        }
        if (null == m_SquadBuilder) {
            return;
        }

        SquadBuilder.onReset += OnSquadButtonReset;
        SquadBuilder.onReset += OnReset;
        SquadManager.SquadRemoved += OnCheckIfSquadRemoved;

        _setupSpawnUnitsPreCheck();
    }

    void _setupSpawnUnitsPreCheck()
    {
        if (null != m_CardButton) {
            m_SquadBuilder.InitUnits(m_SquadMembers, m_CardButton._cardName);
        }
    }

    private void OnCheckIfSquadRemoved()
    {
        if (m_CardButton == null) {
            return;
        }

        // The isDead check keeps a death from being marked and reported again when SquadRemoved
        // fires later.
        if (!m_CardButton.isDead && m_Squad != null && m_Squad.IsDead()) {
            m_CardButton.MarkDead();
            PirateEventCreator.CardDie(m_CardButton.GetCardName().ToString(),PirateEventCreator.CardAction.DIED.ToString());
        }
    }

    /// <summary>
    /// Drops the plan this card queued with OnPush, so a later tap on the spawn zone does not
    /// deploy it; a plan queued by another card is left alone.
    /// </summary>
    internal void Deactivate()
    {
        if (m_SquadBuilder == null || m_CardButton == null) {
            return;
        }
        if (m_SquadBuilder.squadCardName != m_CardButton.GetCardName()) {
            return;
        }
        m_SquadBuilder.RemoveMembers();
        m_SquadMemberAmount = 0;
        m_SquadBuilder.onSquadSpawned -= UpdateSquadRefOnSpawned;
    }

    /// <summary>
    /// The Reset afterwards empties the builder's plan and, through onReset, resets and deselects
    /// every subscribed card.
    /// </summary>
    internal void SelectSquadByReleasingButton()
    {
        SquadManager.Instance.ClearSelection();
        SquadManager.Instance.SelectSquad(m_Squad);
        m_SquadBuilder.Reset(false);
    }

    void OnDestroy()
    {
        SquadBuilder.onReset -= OnSquadButtonReset;
        SquadBuilder.onReset -= OnReset;
        SquadManager.SquadRemoved -= OnCheckIfSquadRemoved;
    }

    private void OnSquadButtonReset()
    {
        if (m_CardButton) {
            m_CardButton.ResetStatus();
        }
    }

    internal void OnReset()
    {
        m_SquadBuilder.RemoveMembers();
        m_SquadMemberAmount = 0;
        m_SquadBuilder.onSquadSpawned -= UpdateSquadRefOnSpawned;
        if (m_CardButton != null) {
            m_CardButton.Deselect();
        }
    }
    
    /// <summary>
    /// Reset must run before subscribing: it raises onReset, whose OnReset handler unsubscribes
    /// UpdateSquadRefOnSpawned, so subscribing first would be undone. The callback is one-shot
    /// because it unsubscribes itself.
    /// </summary>
    internal void OnPush()
    {
        if (m_CardButton == null) {
            return;
        }

        m_SquadBuilder.Reset(false);
        m_SquadBuilder.AddMembers(m_CardButton.GetCardName());
        m_SquadBuilder.onSquadSpawned += UpdateSquadRefOnSpawned;
        m_SquadMemberAmount = AvailableCount;
    }
    private void UpdateSquadRefOnSpawned(Squad squad)
    {
        m_Squad = squad;
        m_SquadBuilder.onSquadSpawned -= UpdateSquadRefOnSpawned;

        if(m_CardButton){m_CardButton.SetFillAmount(1.0f);}
    }
}
