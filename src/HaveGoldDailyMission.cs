/*
 * A daily mission whose progress is the gold currently held in storages, re-read on each check
 * rather than summed from collections, so spending gold can lower it.
 */
using UnityEngine;

public partial class HaveGoldDailyMission : BaseQuest {
	public HaveGoldDailyMission()
	{
	}

	public HaveGoldDailyMission(BaseQuest other) : base(other)
	{
	}



	public override bool Completed()
	{

		CheckProgress();
		return _progress >= Rarity._requirement;

	}

	public override void AddGoldCollected(int amount)
	{

		// The collected amount is ignored; hidden timed missions skip the refresh.
		if(_category == MissionManager.QuestCategory.TIMED)
		{
			if(!_visible)
				return;
		}

		CheckProgress();

	}

	public override void CheckProgress()
	{
		int prog = BuildingManager.Instance.GetGoldAmountInStorages();
		if(_progress == prog)
			return;

		Modified = true;
		_progress = prog;
	}

	public override BaseQuest CreateClone() {
		return new HaveGoldDailyMission(this);
	}
}
