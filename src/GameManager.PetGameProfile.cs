using System;
using System.Collections.Generic;
using Helpshift;
using Prime31;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
	/// <summary>
	/// Each getter below reads from playerProfile and each Set method writes to it. This manager
	/// keeps none of these values itself.
	/// </summary>
	internal int GameCoins
	{
		get
		{
			return playerProfile.GameCoins;
		}
	}

	internal void SetGameCoins(int value)
	{
		playerProfile.SetGameCoins(value);
	}

	internal int GameCash
	{
		get
		{
			return playerProfile.GameCash;
		}
	}

	internal void SetGameCash(int value)
	{
		playerProfile.SetGameCash(value);
	}

	internal int GameDesign
	{
		get
		{
			return playerProfile.GameDesign;
		}
	}

	internal void SetGameDesign(int value)
	{
		playerProfile.SetGameDesign(value);
	}

	internal int GameProgress
	{
		get
		{
			return playerProfile.GameProgress;
		}
	}

	internal void SetGameProgress(int value)
	{
		playerProfile.SetGameProgress(value);
	}

	internal int PetProgress
	{
		get
		{
			return playerProfile.PetProgress;
		}
	}

	internal void SetPetProgress(int value)
	{
		playerProfile.SetPetProgress(value);
	}

	internal int Experience
	{
		get
		{
			return playerProfile.Experience;
		}
	}

	internal void SetExperience(int value)
	{
		playerProfile.SetExperience(value);
	}

	internal int Level
	{
		get
		{
			return playerProfile.Level;
		}
	}

	internal void SetLevel(int value)
	{
		playerProfile.SetLevel(value);
	}

	internal int GameK
	{
		get
		{
			return playerProfile.GameK;
		}
	}

	internal void SetGameK(int value)
	{
		playerProfile.SetGameK(value);
	}

	internal int GameM
	{
		get
		{
			return playerProfile.GameM;
		}
	}

	internal void SetGameM(int value)
	{
		playerProfile.SetGameM(value);
	}

	internal int EnergyCount
	{
		get
		{
			return playerProfile.EnergyCount;
		}
	}

	internal void SetEnergyCount(int value)
	{
		playerProfile.SetEnergyCount(value);
	}

	internal int InvitedCount
	{
		get
		{
			return playerProfile.InvitedCount;
		}
	}

	internal void SetInvitedCount(int value)
	{
		playerProfile.SetInvitedCount(value);
	}

	internal int Cleaning
	{
		get
		{
			return playerProfile.Cleaning;
		}
	}

	internal void SetCleaning(int value)
	{
		playerProfile.SetCleaning(value);
	}

	internal int Regularity
	{
		get
		{
			return playerProfile.Regularity;
		}
	}

	internal void SetRegularity(int value)
	{
		playerProfile.SetRegularity(value);
	}

	internal int DailyBonuses
	{
		get
		{
			return playerProfile.DailyBonuses;
		}
	}

	internal void SetDailyBonuses(int value)
	{
		playerProfile.SetDailyBonuses(value);
	}

	internal int RefreshGameCoins
	{
		get
		{
			return playerProfile.RefreshGameCoins;
		}
	}

	internal void SetRefreshGameCoins(int value)
	{
		playerProfile.SetRefreshGameCoins(value);
	}

	internal int RefreshCoinsPrice
	{
		get
		{
			return playerProfile.RefreshCoinsPrice;
		}
	}

	internal void SetRefreshCoinsPrice(int value)
	{
		playerProfile.SetRefreshCoinsPrice(value);
	}

	internal int RefreshGameDesign
	{
		get
		{
			return playerProfile.RefreshGameDesign;
		}
	}

	internal void SetRefreshGameDesign(int value)
	{
		playerProfile.SetRefreshGameDesign(value);
	}

	internal int RefreshDesignPrice
	{
		get
		{
			return playerProfile.RefreshDesignPrice;
		}
	}

	internal void SetRefreshDesignPrice(int value)
	{
		playerProfile.SetRefreshDesignPrice(value);
	}

	internal int MentalHealth
	{
		get
		{
			return playerProfile.MentalHealth;
		}
	}

	internal void SetMentalHealth(int value)
	{
		playerProfile.SetMentalHealth(value);
	}

	internal int PetHealth
	{
		get
		{
			return playerProfile.PetHealth;
		}
	}

	internal void SetPetHealth(int value)
	{
		playerProfile.SetPetHealth(value);
	}

	/// <summary>
	/// Unlike most values here, this one can be assigned directly instead of through a Set method.
	/// </summary>
	internal int ConsumablesDonated
	{
		get
		{
			return playerProfile.ConsumablesDonated;
		}
		set
		{
			playerProfile.ConsumablesDonated = value;
		}
	}

	internal int WebId
	{
		get
		{
			return playerProfile.WebId;
		}
	}

	internal void SetWebId(int value)
	{
		playerProfile.SetWebId(value);
	}

	internal int Newsletter
	{
		get
		{
			return playerProfile.Newsletter;
		}
	}

	internal void SetNewsletter(int value)
	{
		playerProfile.SetNewsletter(value);
	}

	internal int LinkOpened
	{
		get
		{
			return playerProfile.LinkOpened;
		}
	}

	internal void SetLinkOpened(int value)
	{
		playerProfile.SetLinkOpened(value);
	}

	internal int FoodStatesCount
	{
		get
		{
			return playerProfile.FoodStatesCount;
		}
	}

	internal void SetFoodStatesCount(int value)
	{
		playerProfile.SetFoodStatesCount(value);
	}

	internal int ARMExmix
	{
		get
		{
			return playerProfile.ARMExmix;
		}
	}

	/// <summary>
	/// Unlike the other setters, this one saves player data right away, passing true to
	/// SavePlayerData.
	/// </summary>
	internal void SetARMExmix(int value)
	{
		playerProfile.SetARMExmix(value);
		SavePlayerData(true);
	}

	internal DateTime ARMEtimestamp
	{
		get
		{
			return playerProfile.ARMEtimestamp;
		}
	}

	internal int ARMCmix
	{
		get
		{
			return playerProfile.ARMCmix;
		}
	}

	internal void SetARMCmix(int value)
	{
		playerProfile.SetARMCmix(value);
	}

	internal int ARMCmixLimit
	{
		get
		{
			return playerProfile.ARMCmixLimit;
		}
	}

	internal bool reskinBasket
	{
		get
		{
			return playerProfile.reskinBasket;
		}
	}

	internal void SetReskinBasket(bool value)
	{
		playerProfile.SetReskinBasket(value);
	}

	internal bool boughtMPT
	{
		get
		{
			return playerProfile.boughtMPT;
		}
	}

	internal void SetBoughtMPT(bool value)
	{
		playerProfile.SetBoughtMPT(value);
	}

	internal bool iapPromoTriggered
	{
		get
		{
			return playerProfile.iapPromoTriggered;
		}
	}

	internal void SetIapPromoTriggered(bool value)
	{
		playerProfile.SetIapPromoTriggered(value);
	}

	internal bool starterPackShown
	{
		get
		{
			return playerProfile.starterPackShown;
		}
	}

	internal void SetStarterPackShown(bool value)
	{
		playerProfile.SetStarterPackShown(value);
	}

	internal int ModeUpgradesCount
	{
		get
		{
			return playerProfile.ModeUpgradesCount;
		}
	}

	internal void SetModeUpgradesCount(int value)
	{
		playerProfile.SetModeUpgradesCount(value);
	}

	internal int AccessoryUpgradesCount
	{
		get
		{
			return playerProfile.AccessoryUpgradesCount;
		}
	}

	internal void SetAccessoryUpgradesCount(int value)
	{
		playerProfile.SetAccessoryUpgradesCount(value);
	}

	internal int PerkUpgradesCount
	{
		get
		{
			return playerProfile.PerkUpgradesCount;
		}
	}

	internal void SetPerkUpgradesCount(int value)
	{
		playerProfile.SetPerkUpgradesCount(value);
	}

	/// <summary>
	/// Reads and writes playerProfile.initRating directly, with no Set method in between.
	/// </summary>
	internal bool InitRating
	{
		get
		{
			return playerProfile.initRating;
		}
		set
		{
			playerProfile.initRating = value;
		}
	}

	/// <summary>
	/// Returns playerProfile's list as is. Changes made by callers act on that same list.
	/// </summary>
	internal List<string> AccessoriesInstalled
	{
		get
		{
			return playerProfile.AccessoriesInstalled;
		}
	}

	/// <summary>
	/// Kept in nextAccessoryColonyIndex on this manager, not in playerProfile, so it is not part of
	/// the player values read from playerProfile.
	/// </summary>
	internal int NextAccessoryColonyIndex
	{
		get
		{
			return nextAccessoryColonyIndex;
		}
		set
		{
			nextAccessoryColonyIndex = value;
		}
	}

	internal string CurrentClothes
	{
		get
		{
			return playerProfile.CurrentClothes;
		}
	}

	internal string CurrentForeground
	{
		get
		{
			return playerProfile.CurrentForeground;
		}
	}

	internal string CurrentBackground
	{
		get
		{
			return playerProfile.CurrentBackground;
		}
	}

	internal DateTime BackgroundDisplayedTime
	{
		get
		{
			return playerProfile.BackgroundDisplayedTime;
		}
	}

	internal void SetBackgroundDisplayedTime(DateTime value)
	{
		playerProfile.SetBackgroundDisplayedTime(value);
	}
}
