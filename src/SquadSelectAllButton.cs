/*
 * When a battle controller exists, a click selects all squads and then runs its card-selection
 * handling.
 */
using UnityEngine;

public class SquadSelectAllButton : MonoBehaviour
{
	public void OnClick()
	{
		if ((bool) BattleControl.Instance)
		{
			SquadManager.Instance.SelectAllSquads(true);
			BattleControl.Instance.HandleCardsSelectionEvent();
		}
	}
}
