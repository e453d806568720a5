/*
 * A freeze trap that stuns player units instead of damaging them. Any hit goes through Trigger. On
 * activation, each player soldier within the level's range that isn't already stunned is stunned
 * for StunTime seconds. It then turns off the collider, plays a sound and spawns a pooled hit
 * particle ten times larger than normal. Finally the base class spawns the broken version and
 * removes the trap.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefensiveFreezeTrap : DefensiveBuilding
{
    /// <summary>
    /// Loaded on first activation and kept for reuse by this instance.
    /// </summary>
    private GameObject StunPE;
    public float StunTime = 10f;

    public override bool IsDefensiveTrap()
    {
        return true;
    }

    public override bool Attackable(bool canAlwaysAttack = false)
    {
        if(canAlwaysAttack)
            return true;
        
        return false;
    }

	public override void Takehit(int dmg, GameObject attacker, eWeaponTypes weapon, bool isUsingSpecialPower = false)
	{
		Trigger(null);
	}

    override protected void Activated(SquadMemberAI unitTriggering)
    {
        List<BaseSoldierAI> unitOnTheBoat = BaseSoldierAI.PlayerInstances;
        Vector3 trapPosition = transform.position;
        for (int i=0; i< unitOnTheBoat.Count; i++)
        {
            if (unitOnTheBoat[i] == null)
                continue;
            Vector3 pos = unitOnTheBoat[i].transform.position;
            // Uses plain distance: with a range of 5, a unit at distance 4 is stunned. Units that
            // are already stunned keep their current stun.
            if (Vector3.Distance(pos, trapPosition) <= GetRange() && unitOnTheBoat[i] != null)
            {
                if (!unitOnTheBoat[i].stunned)
                    unitOnTheBoat[i].SetStunned(StunTime);
            }
        }
        GetComponent<Collider>().enabled = false;
        if (StunPE == null)
            StunPE = Resources.Load("Particles/Hits/CFXM_Hit_B Blue", typeof(GameObject)) as GameObject;
        position.y += 0.1f;
        if (AudioManager.sharedInstance != null)
            AudioManager.sharedInstance.PlaySound("naval_disguise");
        if (StunPE)
        {
            Quaternion rotation = Quaternion.identity;
            rotation.x = 1f;
            rotation.y = 0;
            rotation.z = 0;
            GameObject obj = ObjectPoolManager.CreatePooledParticle(StunPE, position, rotation, 1f);
            obj.transform.localScale *= 10;
        }

        base.Activated(unitTriggering);
    }
}
