using UnityEngine;
/// <summary>
/// Replay event that recreates a building with its saved type, level, position and rotation, and
/// marks it as enemy or evil for the replay.
/// </summary>
public class SpawnBuildingEvent : ReplayEvent
{
	private int m_Id;
	private eBuildingType m_Type;
	private int m_Level;
	private Vector3 m_Position;
	private Quaternion m_Rotation;

	// Event for spawning buildings
	public SpawnBuildingEvent(GameObject obj, eBuildingType type, int level, Vector3 position, Quaternion rotation) 
	{
		// The id comes from registering the live object at record time; Execute refuses to run if
		// it is negative.
		m_Id = m_Record.AddObject(obj);
		m_Type = type;
		m_Level = level;
		m_Position = position;
		m_Rotation = rotation;
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public SpawnBuildingEvent(JSONObject json)
	{
		Load(json);
	}

	// Spawns the building in the scene     
	public override void Execute()
	{
		if(m_Id < 0)
		{
			Debug.LogError(GetType() + ".Execute() Can't spawn object with id " + m_Id);
			return;
		}
		
		GameObject obj = BuildingManager.Instance.CreateBuilding(m_Type);
		
		// The id is used up even when CreateBuilding returns null, so the ids handed out during
		// replay stay in the same order as when recording.
		if(obj != null)
			m_Record.AddObject(obj);	// Map created object to id so we can find it later.
		else
			m_Record.SkipObject();
		
		if(obj != null)
		{
			obj.transform.position = m_Position;
			obj.transform.rotation = m_Rotation;
			
			Building building = obj.GetComponentInChildren<Building>();
			if(building)
			{
				// Only the evil pirate camp level makes buildings evil; every other level makes
				// them enemy buildings.
				if(m_Record.m_LevelType == LevelType.EVIL_PIRATE_CAMP)
				{
					building.SetEvil();
				}
				else
				{
					building.SetEnemy();
				}
				
				BuildingData data = new BuildingData();
				// A fresh id is generated on every replay, so it never matches the id the building
				// had in the recorded match.
				data.Id = System.Guid.NewGuid().ToString();
				data.Type = m_Type;
				data.Level = m_Level;
				data.Position = m_Position;
				data.Rotation = m_Rotation;
				// InitLevel and Data must both be set before ReloadLevelData, which then applies
				// the recorded level.
				building.InitLevel = m_Level;
				
				building.Data = data;
				building.ReloadLevelData();
			}
		}
	}
	
	// Marshal's this event into a JSON object.
	public override JSONObject Save()
	{
		JSONObject json = base.Save();
		
		json.AddField("K", m_Id);
		json.AddField("B", m_Type.ToString());
		json.AddField("L", m_Level);
		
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
		
		// The building type is required; an unparsable or missing "B" makes the whole event fail
		// to load.
		if ( !ToolKit.TryParseEnum<eBuildingType>(ref m_Type, json["B"].str) )
		{
			return false;
		}

		// A missing "L" loads as level 0; missing "P" or "R" leave the previous values in place.
		m_Level = json.HasField("L") ? (int)json["L"].n : (int)0;
		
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
		return GetType() + " Id " + m_Id + " " + m_Type + " Level " + m_Level + " Pos " + m_Position;
    }
};
