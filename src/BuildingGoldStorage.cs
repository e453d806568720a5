/*
 * Gold storage building that reports its stored gold and capacity, both to the value bar and to
 * the storage queries.
 */
using UnityEngine;

public class BuildingGoldStorage : Building
{
		#region Value Bar
		public override string GetValueString ()
		{
				// Fills {X} with the stored gold and {Y} with the capacity.
				return Language.Get ( "STORAGE_SPACE", "Buildings" ).Replace ( "{X}", Data.GoldAmount.ToString() ).Replace ( "{Y}", Data.GetGoldStorageSpace (true).ToString () );
		}

		public override float GetValueMin ()
		{
				return 0f;
		}

		public override float GetValueMax ()
		{
				// Uses the same capacity call as GetGoldStorageMaxSpace, so the bar and the
				// storage queries agree.
				return Data.GetGoldStorageSpace ( true );
		}

		public override float GetValueCurrent ()
		{		
				return Data.GoldAmount;
		}
		#endregion

		#region Storage
		public override bool HasGoldStorageSpace()
		{
				return true;
		}

		public override int GetGoldStorageMaxSpace ()
		{
				return Data.GetGoldStorageSpace ( true );				
		}

		public override int GetGoldStorageSpaceLeft ()
		{
				// For example, a capacity of 5000 with 3200 stored leaves 1800.
				return Data.GetGoldStorageSpace ( true ) - Data.GoldAmount;
		}

		public override int GetGoldAmountInStorage ()
		{
				return Data.GoldAmount;
		}
		#endregion

}
