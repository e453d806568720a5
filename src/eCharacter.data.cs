/// <summary>
/// Character choices, with NONE at 0 before the three named characters.
/// </summary>
public enum eCharacter
{
	NONE,
	
	LILY,
	DENISE,
	JENNY	
}
