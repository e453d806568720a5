using UnityEngine;

/// <summary>
/// Replay event for a special attack of the leader.
/// </summary>
public class LeaderSpecialAttackEvent : ReplayEvent {
    private int m_UnitIdx;             // The unit in the record
    private Vector3 m_Position;             // Position the special attack should perform
	private LeaderTalentValues m_Talent = new LeaderTalentValues();             // Special attack type

	/// <summary>
	/// Normal constructor to replay special attacks of the leader.
	/// </summary>
	/// <param name='unit'>
	/// Unit object.
	/// </param>
	/// <param name='position'>
	/// Position of the new attack.
	/// </param>
    public LeaderSpecialAttackEvent(GameObject unit, Vector3 position, LeaderTalentValues talent)
        : base() {
        // The unit is stored as an index into the record so that the replay can look it up again
        // with GetObjectByIndex.
        m_UnitIdx = m_Record.GetIndexByObject(unit);
        m_Position = position;
		m_Talent = talent;
    }
	/// <summary>
	/// Competition replay constructor to repeat special attacks.
	/// </summary>
	/// <param name='args'>
	/// Json object to being formatted in the object.
	/// </param>
	public LeaderSpecialAttackEvent(JSONObject args) {
        Load(args);
    }

    /// <summary>
    /// Execute the provided event.
    /// </summary>
    public override void Execute() {
        GameObject unit = m_Record.GetObjectByIndex(m_UnitIdx);

        // Load sets the index to -1 when "K" is missing. That case, and any object without a
        // SquadMemberAI, is logged and skipped rather than replayed.
        if (unit == null || unit.GetComponent<SquadMemberAI>() == null) {
            Debug.LogError(GetType() + ": No object with index " + m_UnitIdx + "!");
            return;
        }

		// A NONE talent has no action to create, so the event logs an error and ends.
		if(m_Talent.talent == TalentTypes.NONE){
			Debug.LogError("No talent to instantiate");
			return;
		}
		
		// Each active talent gets a new GameObject named after it, with the matching component.
		// ActualAction then receives the unit, the target position and the talent values.
		switch(m_Talent.talent){
		case TalentTypes.BUCKSHOT:{
			Buckshot BucksHot = new GameObject("BUCKSHOT").AddComponent<Buckshot>();
			BucksHot.ActualAction(unit, m_Position, m_Talent);
		}break;
		case TalentTypes.STUN:{
			Stun ActionStun = new GameObject("STUN").AddComponent<Stun>();
			ActionStun.ActualAction(unit, m_Position, m_Talent);
		}break;
		case TalentTypes.SMASH:{
			Smash ActionSmash = new GameObject("SMASH").AddComponent<Smash>();
			ActionSmash.ActualAction(unit, m_Position, m_Talent);
		}break;
		case TalentTypes.TRUE_SHOT:{
			Trueshot trueShot = new GameObject("TRUESHOT").AddComponent<Trueshot>();
			trueShot.ActualAction(unit, m_Position, m_Talent);
			}break;
		case TalentTypes.GROGSHOT:{
			Grogshot grogShot = new GameObject("GROGSHOT").AddComponent<Grogshot>();
			grogShot.ActualAction(unit, m_Position, m_Talent);
		}break;
		case TalentTypes.SHIELD_OTHERS:{
			ShieldOthers shieldOthers = new GameObject("SHIELD_OTHERS").AddComponent<ShieldOthers>();
			shieldOthers.ActualAction(unit, m_Position, m_Talent);
		}break;
		case TalentTypes.AND_GROG_FOR_ALL:{
			GrogForAll grogForAll = new GameObject("GROG_FOR_ALL").AddComponent<GrogForAll>();
			grogForAll.ActualAction(unit, m_Position, m_Talent);
			}break;
		case TalentTypes.TACTICIAN:{
			Tactician tacticianClass = new GameObject("TACTICIAN").AddComponent<Tactician>();
			tacticianClass.ActualAction(unit, m_Position, m_Talent);
			}break;
		case TalentTypes.ZOMBIE_POWDER:{
			ZombiePowder zombiePowder = new GameObject("ZOMBIE_POWDER").AddComponent<ZombiePowder>();
			zombiePowder.ActualAction(unit, m_Position, m_Talent);
			}break;
		case TalentTypes.CURSED_SOIL:{
			CursedGround cursedSoil = new GameObject("CURSED_SOIL").AddComponent<CursedGround>();
			cursedSoil.ActualAction(unit, m_Position, m_Talent);
		}break;
		// Quicken, Sniper, Weapon Training and Armored have no action here, so replaying them does
		// nothing.
		case TalentTypes.QUICKEN: break;
		case TalentTypes.SNIPER: break;
		case TalentTypes.WEAPON_TRAINING: break;
		case TalentTypes.ARMORED: break;
		}
    }

	/// <summary>
	/// Basically the save of data when competition is running to save the replay
	/// </summary>
    public override JSONObject Save() {
        JSONObject obj = base.Save();

        // The short keys "K", "P" and "T" must stay the same as the ones Load reads.
        obj.AddField("K", m_UnitIdx);
        JSONObject position = new JSONObject(JSONObject.Type.OBJECT);
        position.AddField("x", m_Position.x);
        position.AddField("y", m_Position.y);
        position.AddField("z", m_Position.z);
        obj.AddField("P", position);
        JSONObject talent = new JSONObject(JSONObject.Type.OBJECT);
        talent.AddField("t", (int) m_Talent.talent);
        talent.AddField("a", m_Talent.area);
        talent.AddField("d", m_Talent.duration);
        talent.AddField("r", m_Talent.range);
        talent.AddField("f", m_Talent.finalDamage);
        talent.AddField("h", m_Talent.heal);
        talent.AddField("rd", m_Talent.receivedDamage);
        obj.AddField("T", talent);

        
        return obj;
    }

	/// <summary>
	/// Load the competition replay with given params
	/// </summary>
    public override bool Load(JSONObject args) {
        // If the base fields fail to load, the call returns false before this class's fields are
        // touched.
        if (!base.Load(args)) {
            return false;
        }

        // Load unit id
        m_UnitIdx = args.HasField("K") ? (int) args["K"].n : -1;
        // Without "P" the position keeps its previous value, which is Vector3.zero for a freshly
        // constructed Vector3 field.
        if (args.HasField("P")) {
            m_Position.x = (float) args["P"]["x"].n;
            m_Position.y = (float) args["P"]["y"].n;
            m_Position.z = (float) args["P"]["z"].n;
        }
        if (args.HasField("T")) {
            m_Talent.talent = (TalentTypes) (int) args["T"]["t"].n;
            m_Talent.area = (float) args["T"]["a"].n;
            m_Talent.duration = (float) args["T"]["d"].n;
            m_Talent.range = (float) args["T"]["r"].n;
            m_Talent.finalDamage = (int) args["T"]["f"].n;
            m_Talent.heal = (float) args["T"]["h"].n;
            m_Talent.receivedDamage = (float) args["T"]["rd"].n;
        }
        return true;
    }

	/// <summary>
	/// Get Debug Data to check if replay is working
	/// </summary>
    public override string DebugPrint() {
        return GetType() + " Idx " + m_UnitIdx + " Special Attack To " + m_Position;
    }
}
