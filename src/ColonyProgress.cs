/// <summary>
/// Progress record of one colony, kept by GameManager in its unlocked and conquered lists.
/// </summary>
public class ColonyProgress
{
}
