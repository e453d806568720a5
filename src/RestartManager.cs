using System;

/// <summary>
/// Restart notifications for objects that outlive a restart.
/// </summary>
public static class RestartManager
{
	public static Action onRestarted;
}
