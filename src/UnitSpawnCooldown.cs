/*
 * Holds a unit type and empties its timer sprite's fill at start.
 */
using UnityEngine;

public class UnitSpawnCooldown : MonoBehaviour {
	
	public UISprite TimerSprite;
	public UnitTypes unitType;
	
	void Start () {
		if(TimerSprite != null)
			TimerSprite.fillAmount = 0;
	}
}
