/*
 * Rum-producing building. Collecting takes whole units out of a fractional stored amount. A press
 * starts the collectible's rum pickup only when collection is allowed and rum storages have room.
 * The storage overrides report this building's own capacity and contents.
 */
using UnityEngine;

public class BuildingDistillery : ResourceBuilding
{
		public override int RequestCollect()
		{
				// Need an int amount here as we will remove that amount from player
				float value = Mathf.Floor (Data.ItemAmount);
				if (value > 0) {
						Data.ItemAmount -= value;

						RemoveCollectible ();

						return (int)value;
				}

				return 0;
		}

		protected override CollectibleType GetCollectibleType ()
		{
				return CollectibleType.Rum;
		}

		public override void OnPress ()
		{
				// If there is no collectible, collection is not allowed, or every rum storage is
				// full, the press falls through to the base building behaviour.
				if (collectibleScript != null && CanCollect () && !BuildingManager.Instance.AreRumStoragesFull()) {
						collectibleScript.OnCollectRum ();
				} else
						base.OnPress ();
		}

		protected override float GetBuff ()
		{
				// With no GameManager the buff is 0 rather than a neutral 1.
				return GameManager.Instance ? GameManager.Instance.GetRumMultiplier () : 0f;
		}

		public override string GetValueString ()
		{
				int value = (int)BuildingManager.Instance.GetResourceProductionSpeed (buildingType, Level);
				return Language.Get ("RUM_PER_HOUR", "Buildings").Replace ("{X}", value.ToString ());
		}

		#region Storage
		public override bool HasRumProduction ()
		{
				return true;
		}

		public override bool HasInternalRumStorageSpace()
		{
				return true;
		}

		public override int GetRumStorageMaxSpace ()
		{
				return Data.ItemStorageSpace;
		}

		public override int GetRumAmountInStorage ()
		{
				// Truncates, so a stored 2.9 reports as 2.
				return (int)Data.ItemAmount;
		}
		#endregion
}
