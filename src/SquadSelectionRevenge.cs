/*
 * On click, it forwards to whichever parent references are set, having the selection screen store
 * its battle deck and the stronghold loader handle the click. ApplyBattleDeck empties the battle
 * deck, refills it from the selection slots by index, and saves it.
 */
using UnityEngine;
using UnityEngine.Scripting;

public class SquadSelectionRevenge : MonoBehaviour
{
    internal SquadSelectionScreen ParentSquadSelectionScreen;
    internal LoadFriendStronghold friendStrongholdParent;

    private void OnClick()
    {
        if (ParentSquadSelectionScreen != null)
            ParentSquadSelectionScreen.StoreBattleDeck();
        if (friendStrongholdParent != null)
            friendStrongholdParent.HandleClick();
    }

    protected void ApplyBattleDeck()
    {
        if (SelectionSlots.instance == null) return;

        CardManager.EmptyBattleDeck();

        for (int i = 0, imax = SelectionSlots.instance.slots.Length; i < imax; ++i)
        {
            SelectionSlot slot = SelectionSlots.instance.slots[i];
            // Slots whose cardName is 0 are skipped, so no card is set at that index.
            if (slot.cardName == 0) continue;

            CardManager.SetSlot(slot.cardName, i);
        }

        CardManager.SavePlayerDeck();
    }
}
