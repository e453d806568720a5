/*
 * A cannon projectile that, when it explodes, applies splash damage around its position with an
 * explosion sound, then destroys itself.
 */
using System;
using UnityEngine;

public class CannonBall : BallisticProjectile
{
	protected override void Explode()
	{
		ExplosiveDamage explosiveDamage = new ExplosiveDamage(base.Instigator, this.cachedTransform.position, this.splashRadius, this.damage, null, 2f, "SFX/explosion_0", !this.damagePlayerUnits, this.damageBuildings, -1f, true);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
