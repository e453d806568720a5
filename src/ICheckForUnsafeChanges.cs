/// <summary>
/// Implemented by editor helper components whose settings change many objects at once.
/// </summary>
public interface ICheckForUnsafeChanges
{
}
