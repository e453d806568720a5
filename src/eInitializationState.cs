/// <summary>
/// How far a store backend has come in starting up; NONE until it has begun.
/// </summary>
public enum eInitializationState
{
	NONE
}
