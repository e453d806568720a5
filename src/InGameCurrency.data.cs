//============================================================================================
/// <summary>  
/// This enum describes the currency types that are in the game.
///  
/// Do not change the order or add any enums in the middle of all the orders - otherwise all data sent to analytics
/// will be wrong
///  
/// Just to make sure we do not change the order by accident we,
/// have hardcoded all the enum values, if you have to,
/// tick them up like enum.count 8 -> then you can add 9th to the end of the enum
/// but DO NOT change any of the values before so DO NOT put it anywhere in the middle
///  
/// Also do not change these values by accident! if you start editing it, please make sure
/// all the settings y and backend all works OK!
/// </summary>
public enum InGameCurrency
{
    /// <summary>
    /// NONE is 0, so a field of this type that was never assigned reads as no currency, not GOLD.
    /// </summary>
    NONE = 0,
    GOLD = 1, // GOLD is used to buy in game currency, items, etc.
    RUM = 2, // RUM is also an ingame currency
    SKULLS = 3, // skulls are used to buy stuff in the item store
    SPECIAL = 4, // the in game special currency
    PEARLS = 5, // the in game premium currency
    DECORATIVE = 6,
    LEADERXP = 7,
    /// <summary>
    /// CHEST = 8 is the highest value, so the next currency takes 9.
    /// </summary>
    CHEST = 8, //treasure chest
}
