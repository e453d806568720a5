using UnityEngine;

/// <summary>
/// Declares seven reward kinds; SKULL is first and so is the zero default.
/// </summary>
public enum CardRewards
{
    SKULL,
    GOLD,
    RUM,
    GOLD_PRODUCTION,
    RUM_PRODUCTION,
    DUD,
    JACKPOT
}
