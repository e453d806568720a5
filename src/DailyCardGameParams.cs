using System.Collections.Generic;

/// <summary>
/// Static game settings and the shared card reward list; CardRewards is shuffled in place by
/// DailyCardGame.
/// </summary>
public class DailyCardGameParams
{
	/// <summary>
	/// Candidate buildings for the special reward days.
	/// </summary>
	internal static eBuildingType[] WeeklyReward = new eBuildingType[]
	{
		eBuildingType.PREMIUM_PARROT,
		eBuildingType.PREMIUM_UMBRELLA,
		eBuildingType.PREMIUM_KRAKEN,
		eBuildingType.PREMIUM_PLANT,
		eBuildingType.PREMIUM_FLAG
	};

	internal static List<DailyCardGame.CardDetails> CardRewards = new List<DailyCardGame.CardDetails>();

	internal static float GUIspacingWidth = 2f;

	internal static int RumAmount = 100;

	internal static int JackpotRumAmount = 1000;

	/// <summary>
	/// Jackpot settings from the server's "jackpot" object: the chance of drawing it, its price and
	/// the pool it is paid from.
	/// </summary>
	internal static float jackpotChance;

	internal static int jackpotCost;

	internal static int jackpotPool;

	/// <summary>
	/// From the server's "config" object: the price of an extra draw and the smallest reward.
	/// </summary>
	internal static int extraDrawCost;

	internal static int minReward;

	internal static int NumerOfPossibleDraws = 2;

	internal static int Marine = 8;

	internal static int Luxury = 100;
}
