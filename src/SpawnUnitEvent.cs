using UnityEngine;
/// <summary>
/// Replay event that recreates one squad unit, wraps it in its own squad and applies leader or
/// member stats and the weapon level.
/// </summary>
public class SpawnUnitEvent : ReplayEvent
{
	private int m_Id;
	private UnitTypes m_Type;
	private bool m_Player;
	private int m_ArmorLevel;
	private int m_WeaponLevel;
	private float m_Speed;
	private int m_Hitpoints;
	private Vector3 m_Position;
	private Quaternion m_Rotation;

	// Squads coordinate themselves so we can just instantiate and add to a squad.
	public SpawnUnitEvent(GameObject obj, UnitTypes type, bool player, int armorLevel, int weaponLevel, float leaderSpeed, int leaderHitpoints, Vector3 position, Quaternion rotation) 
	{
		m_Id = m_Record.AddObject(obj);	// Generate an Id for later reference.
		m_Type = type;
		m_Player = player;
		m_ArmorLevel = armorLevel;
		m_WeaponLevel =  weaponLevel;
		m_Speed = leaderSpeed;
		m_Hitpoints = leaderHitpoints;
		m_Position = position;
		m_Rotation = rotation;
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public SpawnUnitEvent(JSONObject json)
	{
		Load(json);
	}

	// Spawns the unit in the scene     
	public override void Execute() 
	{
        if(m_Id < 0)
        {
            Debug.LogError(GetType() + ".Execute() Can't spawn object with id " + m_Id);
            return;
        }
        
		// The armor level selects the prefab variant; when no prefab is found, nothing is spawned
		// and its id is skipped so later ids stay in sequence.
		UnityEngine.Object prefab = UnitManager.Instance.GetPrefabForUnitType( (UnitTypes)m_Type, m_ArmorLevel, false, null );
		if(prefab)
		{
			GameObject obj = Object.Instantiate( prefab, m_Position, m_Rotation) as GameObject;
		
			m_Record.AddObject(obj);	// Map created object to id so we can find it later.
		
			// Squads auto organize so we just put them inside a squad, they'll be placed where they should be.
			SquadMemberAI ai = obj.GetComponent<SquadMemberAI>();
			if(ai != null)
			{
				// We need to add them to a squad.
				GameObject squadObject = new GameObject("Replay Squad");
				Squad squad = squadObject.AddComponent<Squad>();
				if(!m_Player)
				{
					squad.SetEnemy();
				}

				// The unit must be added before IsLeader is checked, since that check follows
				// squad membership.
				squad.AddMember(ai, true);
				
				// squad members can be enemies, even "bosses" - pirates and pirate leaders
				if(ai.IsLeader())
				{
					// Only leaders use the recorded speed and hitpoints; other members get their
					// stats from LoadStats instead.
					ai.LoadLeaderStats(0, m_Speed, m_Hitpoints);
					UnitManager.Instance.AttachWeaponPrefabForUnitType(m_Type, obj, m_WeaponLevel);
				}
				else
				{
					if ( m_Player )
					{
						// they're part of the player's squad
						ai.LoadStats(m_Type, false, -1);
					}
					else
					{
						// they're an enemy squad
						Building mansion = Building.GetBuilding(eBuildingType.MANSION);
						// Enemy members are scaled by the current mansion level, falling back to 1
						// when no mansion exists.
						ai.LoadStats(m_Type, false, (mansion != null) ? mansion.Level : 1 ); 
					}
					
					UnitManager.Instance.AttachWeaponPrefabForUnitType(m_Type, obj, m_WeaponLevel); // Replays now support using levels to display the weapons.
				}
			}
		}
		else
		{
			m_Record.SkipObject();	// Keep the id sequence aligned with the recording.
		}
	}
	
	// Marshal's this event into a JSON object.
	public override JSONObject Save()
	{
		JSONObject json = base.Save();
		
		json.AddField("K", m_Id);
		json.AddField("U", m_Type.ToString());
		json.AddField("I", m_Player);
		json.AddField("A", m_ArmorLevel);
		json.AddField("W", m_WeaponLevel);
		json.AddField("S", m_Speed);
		json.AddField("H", m_Hitpoints);
		
		JSONObject position = new JSONObject (JSONObject.Type.OBJECT);
		position.AddField ("x", m_Position.x);
		position.AddField ("y", m_Position.y);
		position.AddField ("z", m_Position.z);
		json.AddField("P", position);
		
		JSONObject rotation = new JSONObject (JSONObject.Type.OBJECT);
		rotation.AddField ("x", m_Rotation.x);
		rotation.AddField ("y", m_Rotation.y);
		rotation.AddField ("z", m_Rotation.z);
		rotation.AddField ("w", m_Rotation.w);
		json.AddField("R", rotation);
		
		return json;
	}
	
	// Loads this event from a JSON object.
	public override bool Load(JSONObject json)
	{
		if ( !base.Load(json) )
		{
			return false;
		}

		// Read contents from the JSON object.
		m_Id = json.HasField("K") ? (int)json["K"].n : -1;
		
		// A missing "U" keeps the current type instead of failing; an unparsable value makes the
		// load fail.
		if ( json["U"] )
		{
			// don't crash for bad data - this occurs when the evil pirates are in a game and someone view's the replay
			if(!ToolKit.TryParseEnum<UnitTypes>(ref m_Type, (json["U"].str)))
			{
				return false;
			}
		}

		// Missing fields fall back to defaults: player true, armor and weapon 0, speed 2.5,
		// hitpoints 400.
		m_Player = json.HasField("I") ? json["I"].b : true;
		m_ArmorLevel = json.HasField("A") ? (int)json["A"].n : (int)0;
		m_WeaponLevel = json.HasField("W") ? (int)json["W"].n : (int)0;
		m_Speed = json.HasField("S") ? (float)json["S"].f : (float)2.5;
		m_Hitpoints = json.HasField("H") ? (int)json["H"].n : (int)400;
		
		if(json.HasField("P"))
		{
			m_Position.x = (float) json["P"]["x"].n;
			m_Position.y = (float) json["P"]["y"].n;
			m_Position.z = (float) json["P"]["z"].n;
		}
		
		if(json.HasField("R"))
		{
			m_Rotation.x = (float) json["R"]["x"].n;
			m_Rotation.y = (float) json["R"]["y"].n;
			m_Rotation.z = (float) json["R"]["z"].n;
			m_Rotation.w = (float) json["R"]["w"].n;
		}
		
		return true;
	}

	public override string DebugPrint() 
    {
		return GetType() + " Id " + m_Id + " Type " + m_Type + " WeaponLvl " + m_WeaponLevel + " ArmorLvl " + m_ArmorLevel + " LeaderSpeed " + m_Speed + " LeaderHitpoints " + m_Hitpoints;
    }
};
