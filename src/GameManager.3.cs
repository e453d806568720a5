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

	/// <summary>
	/// Read-only here. Its value comes only from fhh.
	/// </summary>
	public bool CardSystemPlayer
	{
		get
		{
			return fhh;
		}
	}

	/// <summary>
	/// Keeps one instance across scene loads. A copy created later destroys its own GameObject and
	/// returns before anything below runs, so it never subscribes to events or starts systems.
	/// </summary>
	private void Awake()
	{
		if (fex != null)
		{
			MonoBehaviour.Destroy(base.gameObject);
			return;
		}
		ToolKit.DontDestroyOnLoad(base.gameObject);
		fex = this;
		// Card system, Helpshift flag and Google Play Games start in their off state on every
		// first load; Helpshift is installed later only through InstallHelpshift.
		StartCardSystem(false);
		SetHelpshiftInstalled(false);
		InitializeGooglePlayGames(false);
		// The CallStateBridge component is added only outside the editor.
		if (!UnityEngine.Application.isEditor)
		{
			base.gameObject.AddComponent<CallStateBridge>();
		}
		SocialManager.onAuthenticated += OnFacebookAuthenticated;
		SocialManager.onFriendsLoaded += OnFriendsLoaded;
		// If the network finished before this object woke, the handler is called at once. The
		// subscription follows, so later onInitialized events also reach it.
		if (NetworkManager.IsInitialized)
		{
			OnNetworkInitialized();
		}
		NetworkManager.onInitialized += OnNetworkInitialized;
		TenjinWrapper.Init();
	}

	private void OnNetworkInitialized()
	{
		// Fresh collections on each call, so a repeated network initialization drops the item
		// definitions and colony data built by the last one.
		ffq = new Dictionary<int, ItemDefinition>();
		TakePlayerDataFromNetwork();
		TakeShopDataFromNetwork();
		ffr = new List<ColonyData>();
		LoadInvitedFriendsData();
		LoadFriendInvitations();
		// The coroutines started here run on later frames, so the GameParameters assignment below
		// happens before any of them resumes.
		StartCoroutine(GameLoop());
		if (!fho)
		{
			StartCoroutine(LoadReferralKey());
		}
		StartCoroutine(LoadAwardData());
		StartCoroutine(LoadSafeFireballData());
		Language._miscData = LocalGame.GameParameters;
	}

	public bool HelpshiftInstalled
	{
		get
		{
			return fik;
		}
	}

	private void SetHelpshiftInstalled(bool value)
	{
		fik = value;
	}

	/// <summary>
	/// Runs at most once per instance. The flag is set before install(), so if install() throws,
	/// later calls still return early and do not retry.
	/// </summary>
	public void InstallHelpshift()
	{
		if (HelpshiftInstalled)
		{
			return;
		}
		SetHelpshiftInstalled(true);
		HelpshiftSdk instance = HelpshiftSdk.getInstance();
		instance.install();
		instance.setSDKLanguage("en");
	}

	/// <summary>
	/// Only the live instance cleans up. A copy destroyed in Awake never subscribed, so it must not
	/// null the shared instance or clear card data.
	/// </summary>
	private void OnDestroy()
	{
		if (fex == this)
		{
			AdController.Destroy();
			NetworkManager.onInitialized -= OnNetworkInitialized;
			SocialManager.onAuthenticated -= OnFacebookAuthenticated;
			SocialManager.onFriendsLoaded -= OnFriendsLoaded;
			// Removing a handler that was never added is a no-op for C# events, so these removals
			// cannot fail whether or not the restart handlers were registered.
			RestartManager.onRestarted -= ResetSessionData;
			RestartManager.onRestarted -= ReloadPlayerData;
			RestartManager.onRestarted -= ReloadInvitedFriendsData;
			FacebookManager.sessionOpenedEvent -= OnFacebookSessionOpened;
			StopAllCoroutines();
			fex = null;
			// Runs after the instance reference is cleared, which returns the card system to its
			// off state before its data is cleared.
			StartCardSystem(false);
			CardManager.ClearData();
		}
	}

	/// <summary>
	/// Polls every 0.5 seconds until the tutorial manager is WAITING or ALL_COMPLETED. In any other
	/// mode it keeps rescheduling with no limit.
	/// </summary>
	private void StartGame()
	{
		if (TutorialsManager.Instance.ManagerMode == TutorialsManager.Mode.WAITING || TutorialsManager.Instance.ManagerMode == TutorialsManager.Mode.ALL_COMPLETED)
		{
			TutorialsManager.Instance.StartGame();
		}
		else
		{
			Invoke("StartGame", 0.5f);
		}
	}

	/// <summary>
	/// Issues one query per parameter key. Every query reports to RepeatedMiscDataTaken, so that
	/// handler has to tell the keys apart.
	/// </summary>
	private void TakeMiscDataFromNetwork()
	{
		int num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("1x1_WALLS", RepeatedMiscDataTaken, true));
		int num2 = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("TOPLIST_BROWSE_PRICE_RUM", RepeatedMiscDataTaken, true));
		num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("FRIEND_INV_POLL_TIME", RepeatedMiscDataTaken, true));
		num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("PEARL_REWARD_RAT", RepeatedMiscDataTaken, true));
		num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("PEARL_REWARD_SEAGULL", RepeatedMiscDataTaken, true));
		num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("PEARL_REWARD_CHEST", RepeatedMiscDataTaken, true));
		num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("FACEBOOK_FRIEND_INVITE_IMAGE", RepeatedMiscDataTaken, true));
		num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("FACEBOOK_FRIEND_INVITE_URL", RepeatedMiscDataTaken, true));
		num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("SFL", RepeatedMiscDataTaken, true));
		num = NetworkManager.Instance.ExecuteQueryAndHandleErrors(new RepeatedMiscDataTakenFromNetworkCommand("SFH", RepeatedMiscDataTaken, true));
	}
}
