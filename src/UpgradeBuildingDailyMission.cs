/*
 * A daily mission that counts the buildings of its Building type at its Level, as reported by
 * BuildingManager, and is complete once that count reaches the rarity requirement.
 */
using UnityEngine;

public partial class UpgradeBuildingDailyMission : BaseQuest
{
    public UpgradeBuildingDailyMission()
    {
    }

    public UpgradeBuildingDailyMission(BaseQuest other) : base(other)
    {
    }



    public override bool Completed()
    {
        return Progress >= Rarity._requirement;
    }

    public override int Progress {    
        get
        {
            // Each read recounts, so Completed always compares a fresh count; the empty setter
            // means assigned values are discarded.
            CheckProgress();
            return _progress;
        }
        set { }   
    }

    public override void CheckProgress()
    {
        int amount = BuildingManager.Instance.GetBuildingAmountByLevel(Building, Level);
        if(_progress != amount)
        {
            _progress = amount;
            Modified = true;
        }
    }

    public override BaseQuest CreateClone()
    {
        UpgradeBuildingDailyMission _upgradeBuildingDailyMission = new UpgradeBuildingDailyMission(this);
        return _upgradeBuildingDailyMission;
    }
}
