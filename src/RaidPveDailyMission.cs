/// <summary>
/// Daily quest that is complete once the colony named by LevelId is conquered. Each read of
/// Progress recomputes it as 0 or 1 from game state, flags Modified on change and ignores writes.
/// </summary>
public class RaidPveDailyMission : BaseQuest
{
	public RaidPveDailyMission()
	{
	}

	public RaidPveDailyMission(BaseQuest other) : base(other)
	{
	}

	public override int Progress
	{
		get
		{
			// A hidden timed quest reports 0 and leaves its stored progress unchanged.
			if (_category == MissionManager.QuestCategory.TIMED && !_visible)
			{
				return 0;
			}
			int num = ((!GameManager.Instance.IsColonyConquered(LevelId)) ? 0 : 1);
			if (_progress != num)
			{
				_progress = num;
				Modified = true;
			}
			return _progress;
		}
		set
		{
		}
	}

	public override bool Completed()
	{
		return Progress != 0;
	}

	public override bool Available()
	{
		return true;
	}

	public override BaseQuest CreateClone()
	{
		return new RaidPveDailyMission(this);
	}
}
