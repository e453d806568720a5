using UnityEngine;

/// <summary>
/// Replay marker only; executing it has no effect.
/// </summary>
public class RetreatEvent: ReplayEvent
{
    public RetreatEvent()
    {
    }

    // Built from saved JSON when a downloaded replay is loaded.
    public RetreatEvent(JSONObject json)
    {
        Load(json);
    }

    public override void Execute()
    {
    }
        
    public override string DebugPrint()
    {
        return GetType() + " Retreat!";
    }
}
