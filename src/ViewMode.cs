/// <summary>
/// Two view modes: PREPARE_ATTACK at 0 and VISIT at 1.
/// </summary>
public enum ViewMode 
{
	PREPARE_ATTACK, 
	VISIT
}
