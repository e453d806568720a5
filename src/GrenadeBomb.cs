/*
 * Carries out the grenade bomb when it is placed. Outside a replay it first spends one consumable.
 * It then spawns an explosion effect that lasts 1.5 seconds and plays a sound. After a 1.5-second
 * delay it deals explosive damage, scaled by the player's level for this consumable.
 */
using System.Collections;
using UnityEngine;

public class GrenadeBomb : PlaceableItem
{

    public override void ActualAction(Vector3 hitPos)
    {
        // Replays re-run the action, so the consumable is spent only in live play.
        if (!ReplayManager.Instance.IsReplaying())
            MissionManager.Instance.UseConsumable(PowerupType.GrenadeBomb, 1);
        
        Object explosionEffect = Resources.Load("Particles/Explosions/GrenadeBomb");

        if (explosionEffect)
        {
            Quaternion q2 = Quaternion.identity;
            q2.x = 1f;
            q2.y = 0f;
            q2.z = 0f;
            GameObject spawEffect = Instantiate(explosionEffect, hitPos, q2) as GameObject;

            if (spawEffect)
            {
                // The effect is removed after 1.5 seconds, the same delay before DamageCoroutine
                // applies damage.
                Destroy(spawEffect, 1.5f);
            }
        }
        AudioManager.sharedInstance.PlaySound("sea4_used", true);
        StartCoroutine(this.DamageCoroutine());
    }

    private IEnumerator DamageCoroutine()
    {
        yield return new WaitForSeconds(1.5f);

        // The level is read when the damage lands, not when the bomb is placed.
        int level = UnitManager.Instance.GetConsumableLevel(PowerupType.GrenadeBomb);

        new ExplosiveDamage(null, hitPos, m_Range, level, null, 3f, "SFX/explosion_0", true, true, -1f, true);
    }
}
