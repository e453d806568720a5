public partial class BuildLeaderLoungeDailyMission : BaseQuest
{
    public BuildLeaderLoungeDailyMission()
    {
    }

    public BuildLeaderLoungeDailyMission(BaseQuest other) : base(other)
    {
    }

    /// <summary>
    /// Counts as done as soon as the leaders lounge has any level above 0.
    /// </summary>
    public override bool Completed()
    {
        return BuildingManager.Instance.GetBuildingLevel(eBuildingType.LEADERS_LOUNGE) > 0;
    }

    public override bool Available()
    {
        // Once the lounge exists the mission is not offered; otherwise BaseQuest decides.
        if( BuildingManager.Instance.GetBuildingLevel( eBuildingType.LEADERS_LOUNGE ) > 0 )
        {
            return false;
        }

        return base.Available();
    }

    public override int Progress
    {
        get
        {
            // Each read recomputes progress as 1 or 0 from Completed, replacing any value the
            // setter stored.
            _progress = Completed() ? 1 : 0;
            return _progress;
        }

        set { _progress = value; }
    }

    public override BaseQuest CreateClone()
    {
        // Copies through the BaseQuest copy constructor.
        return new BuildLeaderLoungeDailyMission( this );
    }
}
