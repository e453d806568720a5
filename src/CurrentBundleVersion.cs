using System.Reflection;

/// <summary>
/// The version of the running game build: the major and minor numbers of the game assembly.
/// </summary>
internal static class CurrentBundleVersion
{
	internal static readonly int major = typeof(CurrentBundleVersion).Assembly.GetName().Version.Major;

	internal static readonly int minor = typeof(CurrentBundleVersion).Assembly.GetName().Version.Minor;
}
