public partial class RepairLighthouseDailyMission : BaseQuest
{
	public RepairLighthouseDailyMission()
	{
	}

	public RepairLighthouseDailyMission(BaseQuest other) : base(other)
	{
	}

	public override bool Completed()
	{
		CheckProgress();
		// Progress is binary: 1 once the player has a lighthouse, and 0 otherwise.
		return _progress == 1;
	}

	public override void CheckProgress()
	{
		int num = ((!BuildingManager.Instance.HasLighthouse()) ? 0 : 1);
		if (_progress != num)
		{
			_progress = num;
			// Modified is set only when the progress value actually changes.
			Modified = true;
		}
	}

	public override bool Available()
	{
		return true;
	}

	public override BaseQuest CreateClone()
	{
		// The clone is built through the copy constructor, with this instance as the source.
		RepairLighthouseDailyMission result = new RepairLighthouseDailyMission(this);
		return result;
	}
}
