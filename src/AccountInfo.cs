/// <summary>
/// Holds one account's credentials and profile strings; every field starts empty rather than null.
/// </summary>
internal sealed class AccountInfo {
    internal string Email = string.Empty;
    internal string Password = string.Empty;
    internal string Nickname = string.Empty;
    internal string Region = string.Empty;
    internal string Token = string.Empty;
    internal string DeviceId = string.Empty;
}
