public partial class CollectGoldDailyMission : BaseQuest
{
    public CollectGoldDailyMission()
    {
    }

    public CollectGoldDailyMission(BaseQuest other) : base(other)
    {
    }

    public override bool Completed()
    {
        // Completes when the summed collected gold reaches Rarity._requirement.
        if (_progress >= Rarity._requirement)
        {
            return true;
        }

        return false;
    }
    
    public override bool Available()
    {
        // Not offered while there is no gold storage space; otherwise the base rules decide.
        if (0 == BuildingManager.Instance.GoldStorageSpace)
        {
            return false;
        }

        return (base.Available());
    }
    
    public override void AddGoldCollected(int count)
	{
		// Timed missions that are hidden ignore gold collected, so progress only builds while they
		// are visible.
		if (_category == MissionManager.QuestCategory.TIMED && !_visible)
		{
			return;
		}
		
		Modified = true;
		_progress += count;
	}

	public override BaseQuest CreateClone()
	{
		BaseQuest missionClone = new CollectGoldDailyMission((BaseQuest)this);
		return missionClone;
	}
}
