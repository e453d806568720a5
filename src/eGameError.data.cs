/// <summary>
/// Game error codes, from ERROR_NONE at 0 meaning no error up to ERROR_QUEUE_FULL at 7.
/// </summary>
public enum eGameError
{
	ERROR_NONE,
	ERROR_OUT_OF_TROOPS,
	ERROR_OUT_OF_RUM,
	ERROR_OUT_OF_GOLD,
	ERROR_OUT_OF_SKULLS,
	ERROR_POPULATION_CAP_UNITS,
	ERROR_POPULATION_CAP_SHIPS,
	ERROR_QUEUE_FULL
}
