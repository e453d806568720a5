/// <summary>
/// Three map radial menu modes: EvilPirateCamp, Friend and Enemy, numbered 0 to 2.
/// </summary>
public enum MapRadialMenuMode
{
	EvilPirateCamp,
	Friend,
	Enemy
}
