public class EndEvent : ReplayEvent
{
    public EndEvent()
    {
    }

    // Built from saved JSON when a downloaded replay is loaded.
    public EndEvent(JSONObject json)
    {
        Load(json);
    }

    /// <summary>
    /// Marks the end of a replay and has no effect when executed.
    /// </summary>
    public override void Execute()
    {
    }

    public override string DebugPrint()
    {
        return this.GetType() + " THE END";
    }
}
