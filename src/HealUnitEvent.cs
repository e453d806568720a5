/*
 * A replay event recording a heal on one unit by its record index; it saves to and loads from JSON
 * under short keys, and replays by writing the stored amount into the soldier's hitpoints and
 * refreshing its health bar.
 */
using UnityEngine;

public class HealUnitEvent : ReplayEvent {

    private int		m_iObjIdx;
    private int		m_iHealAmount;

    public HealUnitEvent(GameObject obj, int hp_amount) {
        m_iObjIdx = m_Record.GetIndexByObject(obj);
        m_iHealAmount = hp_amount;

    }

    // Built from saved JSON when a downloaded replay is loaded.
    public HealUnitEvent(JSONObject json) {
        Load(json);
    }

	override public void Execute() {

        GameObject obj = m_Record.GetObjectByIndex(m_iObjIdx);

        if(obj == null || obj.GetComponent<BaseSoldierAI>() == null) {
			Debug.LogError(GetType() + ": No object with index " + m_iObjIdx+ "!");
			return;
		}

        BaseSoldierAI soldier = obj.GetComponent<BaseSoldierAI>();
        // Assigns rather than adds, so the stored value becomes the soldier's hitpoints.
        soldier.m_iHitpoints = m_iHealAmount;
        soldier.UpdateHealthBar();

    }

    public override JSONObject Save() {
		JSONObject eventObj = base.Save();
		eventObj.AddField("K", m_iObjIdx);
		eventObj.AddField("D", m_iHealAmount);
		return eventObj;
	}

	public override bool Load(JSONObject eventObj) {
		if(!base.Load(eventObj)){
			return false;
		}
		// Missing fields load as index -1 and amount 0.
		m_iObjIdx = eventObj.HasField("K") ? (int)eventObj["K"].n : -1;
		m_iHealAmount = eventObj.HasField("D") ? (int)eventObj["D"].n : 0;
		return true;
	}

    public override bool MergeTo(ReplayEvent e) {

        if(e == null || e.GetType() != typeof(HealUnitEvent))
            return false;
        
        if(Mathf.Abs(e.m_Time - m_Time) > 1.5f)
            return false;

        HealUnitEvent otherEvent = (HealUnitEvent)e;

        if(otherEvent.m_iObjIdx != m_iObjIdx)
            return false;

        // Folds this heal into the other event: heals of 20 at time 10.0 and 15 at 11.0 on one
        // unit give the other event 35.
        otherEvent.m_iHealAmount += m_iHealAmount;

        return true;

    }

    public override string DebugPrint() {
        return GetType() + " Idx "+m_iObjIdx + " Amount " + m_iHealAmount;
    }

}
