/*
 * An explosive trap. Any hit goes through Trigger, and activation turns off its collider and deals
 * ExplosiveDamage at its position using the level's range and damage. The base class then spawns
 * the broken version and removes the trap.
 */
using UnityEngine;

public class DefensiveBombOClock : DefensiveBuilding
{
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
		if(cachedCollider)
			cachedCollider.enabled = false;
		
		ExplosiveDamage damage = new ExplosiveDamage(null, cachedTransform.position, GetRange(), GetDamage(), null, 4.0f, "SFX/explosion_0", false, false, -1f, true);
		
		base.Activated(unitTriggering);
	}
}
