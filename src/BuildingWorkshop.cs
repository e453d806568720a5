/*
 * Workshop that always allows card healing and, while its data reports training, checks the unit
 * queue and plays the training animation every frame.
 */
using UnityEngine;

public class BuildingWorkshop : Building
{
	protected override void Update()
	{
		base.Update();

		if (CanHealCards())
		{
			if (data.IsTraining())
			{
				CheckUnitQueuePool();
				PlayAnimation(animTraining, false);
			}
		}
	}

	public override bool CanHealCards()
	{
		return true;
	}
}
