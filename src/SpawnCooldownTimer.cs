/*
 * Keeps a cooldown value clamped to the range 0 to 100, with a spawn flag that turns off when the
 * value reaches 100 and back on only when it reaches 0.
 */
using UnityEngine;
public class SpawnCooldownTimer
{
	public float decreaseRate = 20;
    
    // The following data is the state.
	private float m_CooldownValue = 0.0f;
    private bool m_CanSpawn = true;
    
    // Getters
    public float CooldownValue
    {
    	get { return m_CooldownValue; }
    	set
    	{
    		m_CooldownValue = value;
    		
    		// Values strictly between 0 and 100 leave the flag as it was, so after hitting 100,
    		// spawning stays blocked until the value falls all the way to 0.
    		if ( m_CooldownValue <= 0.0f )
    		{
    			m_CooldownValue = 0.0f;
    			m_CanSpawn = true;
    		}
    		
    		if ( m_CooldownValue >= 100.0f )
    		{
    			m_CooldownValue = 100.0f;
    			m_CanSpawn = false;
    		}
    	}
    }
    
    public bool CanSpawn
    {
    	get { return m_CanSpawn; }
    }
}
