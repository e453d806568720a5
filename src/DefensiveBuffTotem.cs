/*
 * A totem that, on its first Update after the base update, finds the buildings within its range
 * and calls IncreaseAllDefensesPercentage(500) on each; the isDone flag limits this to one run.
 */
using System.Collections.Generic;

public class DefensiveBuffTotem : Building
{
    bool isDone = false;

    protected override void Update()
    {
        base.Update();

        if (isDone) return;
        isDone = true;
        SearchForBuildingsInRange();
    }

    private void SearchForBuildingsInRange()
    {
        List<Building> BuildingsInRange;
        Building.GetBuildingsInRange(out BuildingsInRange, position, GetRange());

        for (int i = 0; i < BuildingsInRange.Count; i++)
        {
            Building selected = BuildingsInRange[i];
            selected.IncreaseAllDefensesPercentage(500);
        }
    }    
}
