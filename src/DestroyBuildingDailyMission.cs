/*
 * Daily mission that counts destroyed buildings, optionally of one type, until the rarity's
 * requirement is reached.
 */
using UnityEngine;

public partial class DestroyBuildingDailyMission : BaseQuest
{
    public DestroyBuildingDailyMission()
    {
    }

    public DestroyBuildingDailyMission(BaseQuest other) : base(other)
    {
    }

    public override bool Completed()
    {
        return _progress >= Rarity._requirement;
    }

    public override void AddBuildingDestroyed(eBuildingType type, int count)
    {
        // Timed missions that are not visible ignore destructions entirely.
        if (_category == MissionManager.QuestCategory.TIMED && !_visible)
            return;

        // NONE accepts every type, so destroying 3 buildings of any kind adds 3 to the progress.
        if (Building == eBuildingType.NONE || type == Building)
        {
            Modified = true;
            _progress += count;
        }
    }

    public override BaseQuest CreateClone()
    {
        var clone = new DestroyBuildingDailyMission(this);
        return clone;
    }
}
