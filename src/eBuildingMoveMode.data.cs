/// <summary>
/// Values are implicit, and the default, NONE, is 0.
/// </summary>
public enum eBuildingMoveMode
{
	NONE,
	MOVE,
	MOVE_ACTIVE, // building is placed, waiting for move action (gold payment) to end building is placed
	MOVE_DESTROY
}
