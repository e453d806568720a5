/*
 * A daily mission whose progress mirrors the rum now held in storages; Completed and each rum
 * collection re-read that total, so it can drop when rum is spent.
 */
using UnityEngine;

public partial class HaveRumDailyMission : BaseQuest {
	public HaveRumDailyMission()
	{
	}

	public HaveRumDailyMission(BaseQuest other) : base(other)
	{
	}


	public override bool Completed()
	{
		CheckProgress();
		return _progress >= Rarity._requirement;
	}

	public override void AddRumCollected(int amount)
	{

		if(_category == MissionManager.QuestCategory.TIMED)
		{
			if(!_visible)
				return;
		}

		CheckProgress();

	}

	/** Check to see if we have the right amount currently in storage */
	public override void CheckProgress()
	{
		int prog = BuildingManager.Instance.GetRumAmountInStorages();
		// Modified is raised only when the stored total actually changed.
		if(_progress == prog)
			return;

		Modified = true;
		_progress = prog;
	}

	public override BaseQuest CreateClone() {
		return new HaveRumDailyMission(this);
	}
}
