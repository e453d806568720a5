using UnityEngine;
/// <summary>
/// Replay event that recreates an item pickup at its recorded position with its item level.
/// </summary>
public class SpawnPickupEvent : ReplayEvent
{
	private int m_Id;
	private int m_Level;
	private Vector3 m_Position;

	public SpawnPickupEvent(GameObject obj, int level) 
	{
		m_Id = m_Record.AddObject(obj);	// Generate an Id for later reference.
		m_Level = level;
		// Reads the transform directly, so obj must not be null here.
		m_Position = obj.transform.position;
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public SpawnPickupEvent(JSONObject json)
	{
		Load(json);
	}

	// Spawns the pickup in the scene     
	public override void Execute() 
	{
        if(m_Id < 0)
        {
            Debug.LogError(GetType() + ".Execute() Can't spawn object with id " + m_Id);
            return;
        }
        
        // The pickup always spawns with identity rotation; rotation is not recorded for pickups.
        GameObject obj = Object.Instantiate(Resources.Load("Collectables/Pickup"), m_Position, Quaternion.identity) as GameObject;
        
		// Registered before the component check so ids stay aligned even if the prefab lacks a
		// Pickup.
		m_Record.AddObject(obj);	// Map created object to id so we can find it later.
        
        Pickup pickup = obj.GetComponent<Pickup>();
        if(pickup)
        {
        	pickup.m_ItemLevel = m_Level;
        }
	}
	
	// Marshal's this event into a JSON object.
	public override JSONObject Save()
	{
		JSONObject json = base.Save();
		
		json.AddField("K", m_Id);
		json.AddField("I", m_Level);
		
		JSONObject position = new JSONObject (JSONObject.Type.OBJECT);
		position.AddField ("x", m_Position.x);
		position.AddField ("y", m_Position.y);
		position.AddField ("z", m_Position.z);
		json.AddField("P", position);
		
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
		// Level is stored under "I" here, not "L" as for buildings; a missing field loads as 0.
		m_Level = json.HasField("I") ? (int)json["I"].n : (int)0;
		
		if(json.HasField("P"))
		{
			m_Position.x = (float) json["P"]["x"].n;
			m_Position.y = (float) json["P"]["y"].n;
			m_Position.z = (float) json["P"]["z"].n;
		}
		
		return true;
	}

	public override string DebugPrint() 
    {
		return GetType() + " Id " + m_Id;
    }
};
