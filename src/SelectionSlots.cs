/*
 * Holds the squad-selection slots behind a static instance, selects slots by card type, and finds,
 * clears or queries slots by card name. For each card type, only the first N slots of that type in
 * array order are unlocked. N is a building count or level from BuildingManager, refreshed on
 * Awake and when a matching building is upgraded. Each selection also tells the squad selection
 * screen which card type to show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectionSlots : MonoBehaviour 
{
	public static SelectionSlots instance;
	public SelectionSlot[] slots;
	public eCardType selectedSlotType;

	void Awake() 
	{
		instance = this;
		BuildingManager.onBuildingUpgraded += HandleBuildingUpgraded;
		RefreshLockedStatus();
	}

	void OnDestroy() {
		if( instance == this ) {
			BuildingManager.onBuildingUpgraded -= HandleBuildingUpgraded;
			instance = null;
		}
	}

	public void SelectSlot(SelectionSlot a_Slot)
	{
		// Selection works by card type, not by slot, so every slot with a matching type is
		// selected. A null argument selects type NONE and deselects every slot whose type is not
		// NONE.
		selectedSlotType = a_Slot != null ? a_Slot.cardType : eCardType.NONE;
		for(int i = 0, count = slots.Length; i < count; ++i){
			SelectionSlot slot = slots[i];
			bool isSelected = slot.cardType == selectedSlotType;
			slot.SetSelected(isSelected);
		}
		if( SquadSelectionScreen.instance ) {
			SquadSelectionScreen.instance.InitPage(selectedSlotType);
		}
	}

	public void RemoveCardFromSlots(eCardName a_CardName)
	{
		for(int i = 0, count = slots.Length; i < count; ++i){
			SelectionSlot slot = slots[i];
			// Every slot holding this card name is cleared, not just the first.
			if(slot.cardName.Equals(a_CardName))
			{
				slot.RemoveCard();
			}
		}
	}

	public ProductItem GetCardFromSlots(eCardName a_CardName)
	{
		for(int i = 0, count = slots.Length; i < count; ++i){
			SelectionSlot slot = slots[i];
			if(slot.cardName.Equals(a_CardName))
			{
				// Returns the ProductItem under the first matching slot. It returns null when no
				// slot matches or that slot has no ProductItem.
				return slot.GetComponentInChildren<ProductItem>();
			}
		}
		return null;
	}

	public bool HasCard(eCardName a_CardName)
	{
		for(int i = 0, count = slots.Length; i < count; ++i){
			SelectionSlot slot = slots[i];
			if( slot.cardName.Equals(a_CardName) ) {
				return true;
			}
		}

		return false;
	}

	public SelectionSlot GetSlotAt(int a_Index)
	{
		if(a_Index < 0 || a_Index >= slots.Length)
			return null;
		return slots[a_Index];
	}

	public SelectionSlot GetFirstSlot() {
		for(int i = 0, count = slots.Length; i < count; ++i){
			SelectionSlot slot = slots[i];
			// Null and locked slots are skipped, so this returns null when every slot is locked.
			if( slot && !slot.Locked) {
				return slot;
			}
		}

		return null;
	}

	void HandleBuildingUpgraded(Building building) {
		// Upgrades of any other building type leave the lock state unchanged.
		switch( building.buildingType ) {
		case eBuildingType.BASIC_BARRACKS:
			RefreshLockedStatus( eCardType.UNIT );
			break;
		case eBuildingType.MAD_ALCHEMIST:
			RefreshLockedStatus( eCardType.POWERUP );
			break;
		case eBuildingType.LEADERS_LOUNGE:
			RefreshLockedStatus( eCardType.LEADER );
			break;
		}
	}

	public void RefreshLockedStatus() {
		RefreshLockedStatus( eCardType.LEADER );
		RefreshLockedStatus( eCardType.UNIT );
		RefreshLockedStatus( eCardType.POWERUP );
	}

	public void RefreshLockedStatus(eCardType cardType) {
		List<SelectionSlot> selectionSlots = new List<SelectionSlot>();
		for(int i = 0, count = slots.Length; i < count; ++i){
			SelectionSlot slot = slots[i];
			if( slot && slot.cardType == cardType) {
				selectionSlots.Add( slot );
			}
		}
		int maxUnlocked = 0;
		switch( cardType ) {
		case eCardType.LEADER:
			maxUnlocked = BuildingManager.Instance.GetAmountOfBuilding( eBuildingType.LEADERS_LOUNGE, 1 );
			break;
		case eCardType.UNIT:
			maxUnlocked = BuildingManager.Instance.GetAmountOfBuilding( eBuildingType.BASIC_BARRACKS, 1 );
			break;
		case eCardType.POWERUP:
			maxUnlocked = BuildingManager.Instance.GetBuildingLevel( eBuildingType.MAD_ALCHEMIST );
			break;
		}
		for(int i = 0, count = selectionSlots.Count; i < count; ++i){
			SelectionSlot slot = selectionSlots[i];
			// A slot's index i counts only slots of this type, from 0, and the slot unlocks when
			// i+1 is at most maxUnlocked. For example, with maxUnlocked 2, the first two UNIT
			// slots unlock and a third stays locked. A card type outside the three cases keeps 0,
			// which locks all of its slots.
			bool isLocked = maxUnlocked < (i + 1);
			slot.SetLocked( isLocked );
		}
	}

	public void ActivateCardUpgradeParticles() {
		StopCoroutine(ShowUpgradeParticles());
		StartCoroutine(ShowUpgradeParticles());
	}

	/// <summary>
	/// Every slot's ProductItem, where one exists, gets the extra-small upgrade particles in the
	/// same frame, because the coroutine ends without waiting.
	/// </summary>
	public IEnumerator ShowUpgradeParticles() {
		for ( int i = 0; i < this.slots.Length; i++) {
			SelectionSlot slot = this.slots[i];
			ProductItem item = slot.GetComponentInChildren<ProductItem>();
			if(item) {
				item.ActivateUpgradeParticles(ProductItem.CardUpgradeParticles.XSmall);
			}
		}
		yield break;
	}
}
