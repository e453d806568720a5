public partial class CollectChestDailyMission : BaseQuest
{
    public CollectChestDailyMission()
    {
    }

    public CollectChestDailyMission(BaseQuest other) : base(other)
    {
    }

    public override bool Completed()
	{
		// Completes once a single matching chest has been counted, whatever the requirement value
		// is.
		if (Progress >= 1)
		{
			return true;
		}

		return false;
    }

	public override bool Available()
	{
		return true;
	}

	public override void AddChestPurchased(Chest.eChestType chestType)
	{
		// The requirement is compared with the chest type, so only purchases of that one type add
		// progress.
		if (Rarity._requirement != (int)chestType)
			return ;
		
        Progress += 1;
        _modified = true;
	}

	public override BaseQuest CreateClone()
	{
		BaseQuest missionClone = new CollectChestDailyMission((BaseQuest)this);
		return missionClone;
	}
}
