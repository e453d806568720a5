/*
 * Makes the combat item that lets the player cast the leader's active talent. OnEnable subscribes
 * to the leader's death, takes the leader from SquadManager and reads its talent in slot 0 as the
 * active one. OnActivate arms the item and listens for a touch release. OnTouchReleased builds the
 * talent values, casts the talent at the ground point, records it for replay and unregisters.
 * UnregisterEvents ends the wait; it is also called on disable while armed and when the leader
 * dies.
 */
using System.Collections.Generic;
using UnityEngine;

//***************************************************
// LeaderSkillUseButton
//***************************************************
public class LeaderSkillUseButton : Item {
    private UnitTypes   leaderType          = UnitTypes.NONE;
    /// <summary>
    /// Fetched again on every enable, together with its unit type.
    /// </summary>
    private SquadMemberAI leaderAI = null;
    private TalentTypes m_activeTalent      = TalentTypes.NONE;
    private TalentTypes m_passiveTalent     = TalentTypes.NONE;
    private LeaderTalentValues m_leaderTalentValues = null;

    public TalentTypes       m_ActiveTalent            { get { return this.m_activeTalent; }  }
    private void SetActiveTalent(TalentTypes m_activeTalent) {this.m_activeTalent = m_activeTalent; }
    public TalentTypes       m_PassiveTalent             { get { return this.m_passiveTalent; }  }
    private void SetPassiveTalent(TalentTypes m_passiveTalent) { this.m_passiveTalent = m_passiveTalent; }
    public LeaderTalentValues leaderTalentValues { get { return this.m_leaderTalentValues; } }
    private void SetLeaderTalentValues(LeaderTalentValues m_leaderTalentValues) { this.m_leaderTalentValues = m_leaderTalentValues; }

    /// <summary>
    /// Each instance starts with no passive talent and an empty set of talent values.
    /// </summary>
    protected override void Awake() {
        this.IsCombatItem = true;
        base.Awake();
        this.SetPassiveTalent( TalentTypes.NONE );
        this.SetLeaderTalentValues( new LeaderTalentValues() );
    }

    protected override void OnEnable () {
        SquadManager.onLeaderDied += this.OnLeaderDied;
        this.leaderAI = SquadManager.Instance.GetLeader();
        this.leaderType = this.leaderAI.unitType;
        this.SetActiveTalent(LeaderManager.Instance.TalentByUnit(this.leaderType, 0));
        base.OnEnable();
        // A passive talent is applied at once, except while a replay runs.
        if ((this.m_PassiveTalent) != TalentTypes.NONE) {
            if (ReplayManager.Instance.IsReplaying())
                return;
            this.ActualizePassiveTalentReplayHack();
        }
    }

    /// <summary>
    /// For AND_GROG_FOR_ALL or TACTICIAN, reads the talent's modifiers into new values, records a
    /// leader special attack event at the origin and runs the matching action on a new game object.
    /// Any other passive talent does nothing.
    /// </summary>
    private void ActualizePassiveTalentReplayHack() {

        if (this.m_PassiveTalent == TalentTypes.AND_GROG_FOR_ALL) {

            Dictionary<SkillModifierType, float> modifications = LeaderManager.Instance.GetTalent(TalentTypes.AND_GROG_FOR_ALL, this.leaderType);
            float m_REDPercent = modifications[SkillModifierType.RANGE_HEAL_PERCENT];
            float m_rangeIncPercent = ( modifications[SkillModifierType.SPECIAL_RANGE_VALUE] );
            LeaderTalentValues m_values = new LeaderTalentValues();
            m_values.range = m_rangeIncPercent;
            m_values.heal = m_REDPercent;
            m_values.talent = this.m_PassiveTalent;
            LeaderSpecialAttackEvent ev = new LeaderSpecialAttackEvent(this.leaderAI.gameObject, Vector3.zero, m_values);
            ReplayManager.Instance.RecordEvent(( ev ));
            GrogForAll replayAction = new GameObject("GROG_FOR_ALL").AddComponent<GrogForAll>();
            replayAction.ActualAction(this.leaderAI.gameObject, Vector3.zero, m_values);
        }
        else if (this.m_PassiveTalent == TalentTypes.TACTICIAN) {

            Dictionary<SkillModifierType, float> modifications2 = LeaderManager.Instance.GetTalent(TalentTypes.TACTICIAN, this.leaderType);
            float m_receivedDamageIncPercent = (modifications2[SkillModifierType.RECEIVED_DAMAGE_PERCENT]);
            float m_rangeIncPercent = (modifications2[SkillModifierType.SPECIAL_RANGE_VALUE]);
            LeaderTalentValues m_values2 = new LeaderTalentValues();
            m_values2.range = m_rangeIncPercent;
            m_values2.receivedDamage = m_receivedDamageIncPercent;
            m_values2.talent = this.m_PassiveTalent;
            LeaderSpecialAttackEvent ev2 = new LeaderSpecialAttackEvent(this.leaderAI.gameObject, Vector3.zero, m_values2);
            ReplayManager.Instance.RecordEvent(( ev2 ));
            Tactician replayAction2 = new GameObject("TACTICIAN").AddComponent<Tactician>();
            replayAction2.ActualAction(this.leaderAI.gameObject, Vector3.zero, m_values2);
        }
    }

    /// <summary>
    /// The press arms the active talent: the release that ends it is consumed by the squad builder,
    /// and the next release on the ground casts it there.
    /// </summary>
    public override void OnActivate() {
        if (ReplayManager.Instance.IsReplaying())
            return;
        // Arms only when it is not already armed and no item is active anywhere, since ActiveItem
        // is shared by all items.
        if (!IsActive && Item.ActiveItem == null) {
            ActiveItem = this;
            IsActive = true;
            SquadManager.Instance.m_LeaderUseSkill = true;
            TouchManager.onRelease += this.OnTouchReleased;
        }
    }

    public override void UnregisterEvents() {
        TouchManager.onRelease -= this.OnTouchReleased;
        base.UnregisterEvents();
    }

    /// <summary>
    /// Casts the active talent with the leader's values at the released ground point, records it
    /// for the replay and starts the cooldown.
    /// </summary>
    private void OnTouchReleased(GameObject go) {
        // A release over the GUI is ignored, and the talent stays armed.
        if (TouchManager.Instance.TouchOnGUI)
            return;
        SquadManager.Instance.cancelTouch = true;
        Vector3 hitPos = TouchManager.Instance.HitPointGround;
        // The touch is cancelled for the squad, and the hit point is dropped to the ground before
        // it is used.
        ToolKit.DropToGround(ref hitPos);
        LeaderTalentValues values = new LeaderTalentValues();
        values.talent = this.m_ActiveTalent;
        // Each value is the leader's modifier for its category; damage is truncated to an integer,
        // so 37.8 becomes 37.
        values.area = LeaderManager.Instance.GetTalentModifier(this.leaderType, LeaderManager.SkillModifierCategorys.AREA, true);
        values.cooldown = LeaderManager.Instance.GetTalentModifier(this.leaderType, LeaderManager.SkillModifierCategorys.COOLDOWN, true);
        values.duration = LeaderManager.Instance.GetTalentModifier(this.leaderType, LeaderManager.SkillModifierCategorys.DURATION, true);
        values.range = LeaderManager.Instance.GetTalentModifier(this.leaderType, LeaderManager.SkillModifierCategorys.RANGE, true);
        values.finalDamage = (int)LeaderManager.Instance.GetTalentModifier(this.leaderType, LeaderManager.SkillModifierCategorys.DAMAGE, true);
        this.SetLeaderTalentValues(values);
        // The cooldown of this cast comes from the talent's own cooldown modifier.
        this.m_CoolDownTime = values.cooldown;
        this.leaderAI.StartSpecialAttack(true);
        LeaderSpecialAttackEvent ev = new LeaderSpecialAttackEvent(this.leaderAI.gameObject, hitPos, values);
        // The event is recorded before it executes, so the replay holds the same values and point.
        ReplayManager.Instance.RecordEvent(ev);
        ev.Execute();
        ItemUsed();
        // Unregistering removes the release handler, so each press casts at most once.
        UnregisterEvents();
    }

    /// <summary>
    /// Subtracts from the running cooldown with no floor; for example, 10 left minus 3 gives 7.
    /// </summary>
    public void ReduceCooldown(float cooldownRest){
        this.m_CoolDown -= cooldownRest;
    }

    /// <summary>
    /// An armed item stops listening when it is disabled.
    /// </summary>
    protected void OnDisable() {
        SquadManager.onLeaderDied -= this.OnLeaderDied;
        if (IsActive)
            UnregisterEvents();
    }
    

    /// <summary>
    /// Drops any armed wait when the leader dies.
    /// </summary>
    private void OnLeaderDied() {
        this.UnregisterEvents();
    }
}
