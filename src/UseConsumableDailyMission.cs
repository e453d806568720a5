public partial class UseConsumableDailyMission : BaseQuest
{
	public UseConsumableDailyMission()
	{
	}

	public UseConsumableDailyMission(BaseQuest other) : base(other)
	{
	}

	public override bool Completed ()
	{
		// Complete once progress reaches the rarity's requirement; with a requirement of 3,
		// progress 3 or more completes it.
		if (_progress >= Rarity._requirement)
			return true;
		return false;
	}
	
	public override bool Available()
	{
		// Needs the MAD_ALCHEMIST building at level 1 or above.
		if(BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST) < 1)
			return false;
		// LAST_ITEM means any consumable counts, so no brewing requirement is checked for it.
		if(_consumable != PowerupType.LAST_ITEM)
		{
			if (!UnitManager.Instance.RequirementsMetForBrewing(_consumable))
				return false;
		}
		
		return base.Available();
	}

	public override void AddConsumableUsed (PowerupType type, int usage)
	{
		// A quest that is not visible counts no usage.
		if (!_visible)
			return;
		
		// Counts usage of any consumable when the target is LAST_ITEM; otherwise it counts only
		// the matching type.
		if (_consumable == PowerupType.LAST_ITEM || _consumable == type)
		{
			Modified = true;
			_progress += usage;
		}
	}

	public override BaseQuest CreateClone ()
	{
		UseConsumableDailyMission clone = new UseConsumableDailyMission(this);
		return clone;
	}
}
