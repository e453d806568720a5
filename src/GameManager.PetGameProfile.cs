using System;
using System.Collections.Generic;
using Helpshift;
using Prime31;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
	/// <summary>
	/// Each getter below reads from ffo and each Set method writes to it. This manager keeps none
	/// of these values itself.
	/// </summary>
	internal int GameCoins
	{
		get
		{
			return ffo.GameCoins;
		}
	}

	internal void SetGameCoins(int value)
	{
		ffo.SetGameCoins(value);
	}

	internal int GameCash
	{
		get
		{
			return ffo.GameCash;
		}
	}

	internal void SetGameCash(int value)
	{
		ffo.SetGameCash(value);
	}

	internal int GameDesign
	{
		get
		{
			return ffo.GameDesign;
		}
	}

	internal void SetGameDesign(int value)
	{
		ffo.SetGameDesign(value);
	}

	internal int GameProgress
	{
		get
		{
			return ffo.GameProgress;
		}
	}

	internal void SetGameProgress(int value)
	{
		ffo.SetGameProgress(value);
	}

	internal int PetProgress
	{
		get
		{
			return ffo.PetProgress;
		}
	}

	internal void SetPetProgress(int value)
	{
		ffo.SetPetProgress(value);
	}

	internal int Experience
	{
		get
		{
			return ffo.Experience;
		}
	}

	internal void SetExperience(int value)
	{
		ffo.SetExperience(value);
	}

	internal int Level
	{
		get
		{
			return ffo.Level;
		}
	}

	internal void SetLevel(int value)
	{
		ffo.SetLevel(value);
	}

	internal int GameK
	{
		get
		{
			return ffo.GameK;
		}
	}

	internal void SetGameK(int value)
	{
		ffo.SetGameK(value);
	}

	internal int GameM
	{
		get
		{
			return ffo.GameM;
		}
	}

	internal void SetGameM(int value)
	{
		ffo.SetGameM(value);
	}

	internal int EnergyCount
	{
		get
		{
			return ffo.EnergyCount;
		}
	}

	internal void SetEnergyCount(int value)
	{
		ffo.SetEnergyCount(value);
	}

	internal int InvitedCount
	{
		get
		{
			return ffo.InvitedCount;
		}
	}

	internal void SetInvitedCount(int value)
	{
		ffo.SetInvitedCount(value);
	}

	internal int Cleaning
	{
		get
		{
			return ffo.Cleaning;
		}
	}

	internal void SetCleaning(int value)
	{
		ffo.SetCleaning(value);
	}

	internal int Regularity
	{
		get
		{
			return ffo.Regularity;
		}
	}

	internal void SetRegularity(int value)
	{
		ffo.SetRegularity(value);
	}

	internal int DailyBonuses
	{
		get
		{
			return ffo.DailyBonuses;
		}
	}

	internal void SetDailyBonuses(int value)
	{
		ffo.SetDailyBonuses(value);
	}

	internal int RefreshGameCoins
	{
		get
		{
			return ffo.RefreshGameCoins;
		}
	}

	internal void SetRefreshGameCoins(int value)
	{
		ffo.SetRefreshGameCoins(value);
	}

	internal int RefreshCoinsPrice
	{
		get
		{
			return ffo.RefreshCoinsPrice;
		}
	}

	internal void SetRefreshCoinsPrice(int value)
	{
		ffo.SetRefreshCoinsPrice(value);
	}

	internal int RefreshGameDesign
	{
		get
		{
			return ffo.RefreshGameDesign;
		}
	}

	internal void SetRefreshGameDesign(int value)
	{
		ffo.SetRefreshGameDesign(value);
	}

	internal int RefreshDesignPrice
	{
		get
		{
			return ffo.RefreshDesignPrice;
		}
	}

	internal void SetRefreshDesignPrice(int value)
	{
		ffo.SetRefreshDesignPrice(value);
	}

	internal int MentalHealth
	{
		get
		{
			return ffo.MentalHealth;
		}
	}

	internal void SetMentalHealth(int value)
	{
		ffo.SetMentalHealth(value);
	}

	internal int PetHealth
	{
		get
		{
			return ffo.PetHealth;
		}
	}

	internal void SetPetHealth(int value)
	{
		ffo.SetPetHealth(value);
	}

	/// <summary>
	/// Unlike most values here, this one can be assigned directly instead of through a Set method.
	/// </summary>
	internal int ConsumablesDonated
	{
		get
		{
			return ffo.ConsumablesDonated;
		}
		set
		{
			ffo.ConsumablesDonated = value;
		}
	}

	internal int WebId
	{
		get
		{
			return ffo.WebId;
		}
	}

	internal void SetWebId(int value)
	{
		ffo.SetWebId(value);
	}

	internal int Newsletter
	{
		get
		{
			return ffo.Newsletter;
		}
	}

	internal void SetNewsletter(int value)
	{
		ffo.SetNewsletter(value);
	}

	internal int LinkOpened
	{
		get
		{
			return ffo.LinkOpened;
		}
	}

	internal void SetLinkOpened(int value)
	{
		ffo.SetLinkOpened(value);
	}

	internal int FoodStatesCount
	{
		get
		{
			return ffo.FoodStatesCount;
		}
	}

	internal void SetFoodStatesCount(int value)
	{
		ffo.SetFoodStatesCount(value);
	}

	internal int ARMExmix
	{
		get
		{
			return ffo.ARMExmix;
		}
	}

	/// <summary>
	/// Unlike the other setters, this one saves player data right away, passing true to
	/// SavePlayerData.
	/// </summary>
	internal void SetARMExmix(int value)
	{
		ffo.SetARMExmix(value);
		SavePlayerData(true);
	}

	internal DateTime ARMEtimestamp
	{
		get
		{
			return ffo.ARMEtimestamp;
		}
	}

	internal int ARMCmix
	{
		get
		{
			return ffo.ARMCmix;
		}
	}

	internal void SetARMCmix(int value)
	{
		ffo.SetARMCmix(value);
	}

	internal int ARMCmixLimit
	{
		get
		{
			return ffo.ARMCmixLimit;
		}
	}

	internal bool reskinBasket
	{
		get
		{
			return ffo.reskinBasket;
		}
	}

	internal void SetReskinBasket(bool value)
	{
		ffo.SetReskinBasket(value);
	}

	internal bool boughtMPT
	{
		get
		{
			return ffo.boughtMPT;
		}
	}

	internal void SetBoughtMPT(bool value)
	{
		ffo.SetBoughtMPT(value);
	}

	internal bool iapPromoTriggered
	{
		get
		{
			return ffo.iapPromoTriggered;
		}
	}

	internal void SetIapPromoTriggered(bool value)
	{
		ffo.SetIapPromoTriggered(value);
	}

	internal bool starterPackShown
	{
		get
		{
			return ffo.starterPackShown;
		}
	}

	internal void SetStarterPackShown(bool value)
	{
		ffo.SetStarterPackShown(value);
	}

	internal int ModeUpgradesCount
	{
		get
		{
			return ffo.ModeUpgradesCount;
		}
	}

	internal void SetModeUpgradesCount(int value)
	{
		ffo.SetModeUpgradesCount(value);
	}

	internal int AccessoryUpgradesCount
	{
		get
		{
			return ffo.AccessoryUpgradesCount;
		}
	}

	internal void SetAccessoryUpgradesCount(int value)
	{
		ffo.SetAccessoryUpgradesCount(value);
	}

	internal int PerkUpgradesCount
	{
		get
		{
			return ffo.PerkUpgradesCount;
		}
	}

	internal void SetPerkUpgradesCount(int value)
	{
		ffo.SetPerkUpgradesCount(value);
	}

	/// <summary>
	/// Reads and writes ffo.initRating directly, with no Set method in between.
	/// </summary>
	internal bool InitRating
	{
		get
		{
			return ffo.initRating;
		}
		set
		{
			ffo.initRating = value;
		}
	}

	/// <summary>
	/// Returns ffo's list as is. Changes made by callers act on that same list.
	/// </summary>
	internal List<string> AccessoriesInstalled
	{
		get
		{
			return ffo.AccessoriesInstalled;
		}
	}

	/// <summary>
	/// Kept in fij on this manager, not in ffo, so it is not part of the player values read from
	/// ffo.
	/// </summary>
	internal int NextAccessoryColonyIndex
	{
		get
		{
			return fij;
		}
		set
		{
			fij = value;
		}
	}

	internal string CurrentClothes
	{
		get
		{
			return ffo.CurrentClothes;
		}
	}

	internal string CurrentForeground
	{
		get
		{
			return ffo.CurrentForeground;
		}
	}

	internal string CurrentBackground
	{
		get
		{
			return ffo.CurrentBackground;
		}
	}

	internal DateTime BackgroundDisplayedTime
	{
		get
		{
			return ffo.BackgroundDisplayedTime;
		}
	}

	internal void SetBackgroundDisplayedTime(DateTime value)
	{
		ffo.SetBackgroundDisplayedTime(value);
	}
}
