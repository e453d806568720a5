using UnityEngine;

//Upgrading a card to next level will increase the progress of this daily mission.
public partial class UpgradeCardDailyMission : BaseQuest
{
	public UpgradeCardDailyMission()
	{
	}

	public UpgradeCardDailyMission(BaseQuest other) : base(other)
	{
	}

	public override bool Completed()
	{
		return Progress >= Rarity._requirement;
	}
		
	public override int Progress
	{    
		get
		{	
			// For a specific card, progress is that card's level, never below the stored value, so
			// a level read of 3 with 2 stored gives 3.
			if(CardName != eCardName.NONE) //This mission is based on a specific card so we have to count progress from 0
			{
				// Mathf.Max keeps progress from dropping if the stored value is already higher.
				int progress = Mathf.Max(_progress, CardManager.GetPlayerCardLevel(CardName));
				if(_progress != progress)
				{
                    Modified = true;
					_progress = progress;					
				}				
			}
			return _progress;
		}
		set
		{
			_progress = value;
		}
	}
	
	public override void AddCardUpgraded(eCardName cardName)
	{
		// Only missions not tied to a card count every upgrade; card-specific missions use the
		// level in the getter.
		if(CardName == eCardName.NONE)
		{
		    Modified = true;
			_progress++;
		}			
	}
	
	public override bool Available()
	{
		return true;
	}

    public override BaseQuest CreateClone()
    {
        UpgradeCardDailyMission _upgradeCardDailyMission = new UpgradeCardDailyMission(this);
        return _upgradeCardDailyMission;
    }
}
