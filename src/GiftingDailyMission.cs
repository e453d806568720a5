public partial class GiftingDailyMission : BaseQuest
{
	public GiftingDailyMission()
	{
	}

	public GiftingDailyMission(BaseQuest other) : base(other)
	{
	}

	public override bool Completed ()
	{
		// Example: with a requirement of 3, progress 3 completes the quest and progress 2 does
		// not.
		if(_progress >= Rarity._requirement)
			return true;
		return false;
	}

	public override bool Available()
	{
		// The quest is offered only from lighthouse level 2, before any base checks.
		if(BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) < 2)
		{
            return false;
		}

		return base.Available();
	}

    // Additional logic for PlayerGifted
	public override void PlayerGifted(int cnt)
	{
		// A timed quest that is not visible ignores gifts.
		if(_category == MissionManager.QuestCategory.TIMED && !_visible)
		{
			return;
		}


		Modified = true;
		_progress += cnt;
	}

	public override BaseQuest CreateClone()
	{
		GiftingDailyMission clone = new GiftingDailyMission(this);
		return clone;
	}
}
