/// <summary>
/// Daily quest for raiding players that only counts while visible. Each PlayerRaided call adds the
/// reported count to progress, and the quest completes once progress reaches the rarity's
/// requirement.
/// </summary>
public class RaidPlayersDailyMission : BaseQuest
{
	public RaidPlayersDailyMission()
	{
	}

	public RaidPlayersDailyMission(BaseQuest other) : base(other)
	{
	}

	public override bool Completed()
	{
		if (_progress >= Rarity._requirement)
		{
			return true;
		}
		return false;
	}

	public override void PlayerRaided(int evilCofCount)
	{
		if (!_visible)
		{
			return;
		}
		Modified = true;
		_progress += evilCofCount;
	}

	public override BaseQuest CreateClone()
	{
		return new RaidPlayersDailyMission(this);
	}
}
