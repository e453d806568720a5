using UnityEngine;

public class UnBlockEvent : ReplayEvent
{
	string gridId;

	public UnBlockEvent(string gridid)
	{ gridId = gridid; }

	// Built from saved JSON when a downloaded replay is loaded.
	public UnBlockEvent(JSONObject json)
	{
		Load(json);
	}
	
	public override void Execute()
	{
		// The grid is recorded before any blocker is cleared, so later grid changes will not block
		// it again.
		BlockerManager.Instance.AddUnBlockedGrid(gridId, true, true); // needs to be set so when grid will change they wont be blocked again

		// Also finds inactive blockers, so hidden ones are unblocked too.
		GridBlocker[] allBlockers = UnityEngine.Resources.FindObjectsOfTypeAll<GridBlocker>();
		foreach(GridBlocker blocker in allBlockers) 
		{
			if(blocker.UniqueID == gridId)
			{
				blocker.Block(false);
			}
		}
	}

	public override JSONObject Save()
	{
		JSONObject json = base.Save();
		json.AddField("B", gridId);
		return json;
	}

	public override bool Load(JSONObject json)
	{
		if (!base.Load(json))
			return false;
		
		// A missing "B" field leaves an empty id, which the blocker loop will not match unless a
		// blocker has an empty id.
		gridId	= json.HasField("B")?json["B"].str:string.Empty;
		
		return true;
	}
	
	public override string DebugPrint()
	{
		return this.GetType() + " Grid id " + gridId;
	}
}
