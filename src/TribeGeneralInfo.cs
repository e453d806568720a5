/// <summary>
/// General facts of the player's tribe, kept beside the emblem and role of TribeBasicInfo.
/// GameManager holds one; no member of it is read yet.
/// </summary>
internal sealed class TribeGeneralInfo
{
}
