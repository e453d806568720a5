public class EndEvent : ReplayEvent
{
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
