public partial class CollectRumDailyMission : BaseQuest
{
	public CollectRumDailyMission()
	{
	}

	public CollectRumDailyMission(BaseQuest other) : base(other)
	{
	}

	public override bool Completed()
	{
		// Complete once accumulated progress reaches the requirement set by the rarity.
		return base._progress >= this.Rarity._requirement;
	}

	public override bool Available()
	{
		// Offered only when rum storage space is nonzero and the base rules also allow it.
		return BuildingManager.Instance.RumStorageSpace != 0 && base.Available();
	}

	public override void AddRumCollected(int collected)
	{
		// Timed quests that are not visible ignore collected rum.
		if (this._category == MissionManager.QuestCategory.TIMED && !this._visible)
		{
			return;
		}
		this.Modified = true;
		this._progress += collected;
	}

	public override BaseQuest CreateClone()
	{
		return new CollectRumDailyMission(this);
	}
}
