/*
 * A daily mission that sums healing amounts reported for a chosen card, or for any card, and is
 * complete once the sum reaches the rarity's requirement.
 */
using UnityEngine;

public partial class HealCardDailyMission : BaseQuest {
	public HealCardDailyMission()
	{
	}

	public HealCardDailyMission(BaseQuest other) : base(other)
	{
	}


	public override bool Completed()
	{
		if(_progress >= Rarity._requirement)
		{
			return true;
		}	
		return false;
	}

	public override bool Available ()
	{
		return true;
	}

	public override void AddCardHealed(eCardName card, int amount) {
		// Heals reported while the mission is hidden are dropped, whatever its category.
		if(!_visible) return;
		
		// eCardName.NONE counts heals of every card; otherwise only the matching card counts.
		if(CardName == eCardName.NONE || card == CardName)
		{
			Modified = true;
			_progress += amount;
		}
	}

	public override BaseQuest CreateClone() {
		return new HealCardDailyMission(this);
	}
}
