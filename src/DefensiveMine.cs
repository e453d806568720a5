/*
 * An explosive mine. It turns off animation culling before base Start. When hit it fires once, and
 * the triggered flag ignores later hits. On activation it disables its collider, deals
 * ExplosiveDamage at its position with the level's range and damage, and lets the base class spawn
 * the broken version and remove it.
 */
using UnityEngine;

public class DefensiveMine : DefensiveBuilding
{
    private bool triggered = false;

    public override void Start()
    {
        AllowAnimationCulling = false;
        base.Start();
    }

    public override bool IsDefensiveTrap()
    {
        return true;
    }

    public override bool Attackable(bool canAlwaysAttack = false)
    {
        if (canAlwaysAttack)
            return true;

        return false;
    }

    public override void Takehit(int dmg, GameObject attacker, eWeaponTypes weapon, bool isUsingSpecialPower = false)
    {
        if (triggered)
            return;

        Trigger(null);
        triggered = true;
    }

    override protected void Activated(SquadMemberAI unitTriggering)
    {
        if (cachedCollider)
            cachedCollider.enabled = false;

        ExplosiveDamage damage = new ExplosiveDamage(null, cachedTransform.position, GetRange(), GetDamage(), null, 4.0f, "SFX/explosion_0", false, false, -1f, true);
        
        base.Activated(unitTriggering);
    }
}
