/// <summary>
/// Definitions shared by the animation event actions.
/// </summary>
public static class GlobalDefinition
{
	/// <summary>
	/// Kind of action AnimEvent.AddAction creates; passed as its int value.
	/// </summary>
	public enum FireActionType
	{
		FireParticle,
		FireSound,
		FireMessage,
		FireProjectile
	}
}
