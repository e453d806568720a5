using UnityEngine;

public class BuildingGiftBarrel : BuildingCollectable
{
		public GiftBarrel m_GiftBarrel;

		internal Item m_Item; //Is the actual item in the barrelItem at all times, because the access is used multiple times
	
		public override void OnDestroy ()
		{
			// Unregistered from the moved-building list before base teardown.
			BuildingManager.Instance.RemoveFromMovedBuilding ( this );

			base.OnDestroy ();

			// The barrel item's amount is reset when this building is destroyed.
			GiftBarrelItem giftBarrel = m_Item as GiftBarrelItem;

			if ( giftBarrel )
				giftBarrel.ResetAmount ();
		}

		public override void OnPress ()
		{
			// Collecting is allowed only in the player's own stronghold; with no GameManager the
			// press still goes through.
			if ( GameManager.Instance != null && !GameManager.Instance.IsInPlayerStronghold () )
					return;

			if ( m_GiftBarrel )
					m_GiftBarrel.BeginCollect ();
		}
}
