/*
 * When the projectile explodes, it spawns a bare GameObject carrying a MolotovArea and starts it.
 * That area gets the instigator, the final target position as its center, the splash radius,
 * timerToExplode as the burn lifetime and damage as damage per second. The projectile itself is
 * then destroyed.
 */
using UnityEngine;

public class Molotov : BallisticProjectile
{
    public GameObject areaParticle;
    public string audioFile;
    internal float timerToExplode;

    protected override void Explode()
    {
        GameObject go = new GameObject();
        if (go)
        {
            go.name = "MolotovArea";
            go.transform.position = cachedTransform.position;
            MolotovArea molotovArea = go.AddComponent<MolotovArea>();
            if (molotovArea)
            {
                molotovArea.Init(Instigator, finalTargetPosition, splashRadius, timerToExplode, damage);
                molotovArea.InitEffects(areaParticle, audioFile);
                molotovArea.Execute();
            }
        }
        Object.Destroy(gameObject);
    }

}
