using UnityEngine;

/// <summary>
/// Replay marker only; executing it has no effect.
/// </summary>
public class RetreatEvent: ReplayEvent
{
    public override void Execute()
    {
    }
        
    public override string DebugPrint()
    {
        return GetType() + " Retreat!";
    }
}
