/// <summary>
/// Enum for different map types. Same ingame map object is used for all map modes (colony, enemies, friends, top lists, battle, etc)
/// </summary>
public enum MAP_TYPE 
{
	/// <summary>
	/// TYPE_NONE is 0 and therefore the default value of this enum.
	/// </summary>
	TYPE_NONE,
	TYPE_COLONY,
	TYPE_ENEMIES,
	TYPE_FRIENDS,
	TYPE_TOP,
	TYPE_ONE_TO_RULE_THEM_ALL,
}
