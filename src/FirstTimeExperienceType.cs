/// <summary>
/// Steps of the first-time-experience funnel that PirateEventCreator.FirstTimeExperience reports,
/// for the places that send a step by name rather than by number.
/// </summary>
public static class FirstTimeExperienceType
{
	/// <summary>
	/// A building upgrade is started; the same step the upgrade button sends once confirmed.
	/// </summary>
	public const int FTE_UPGRADE_BUILDING = 17;
}
