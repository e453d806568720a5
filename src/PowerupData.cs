/// <summary>
/// A consumable the player has unlocked: its level and how many are in stock.
/// </summary>
public class PowerupData
{
	public int Level;

	public int Count;

	public PowerupData(int level, int count)
	{
		Level = level;
		Count = count;
	}
}
