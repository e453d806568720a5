using UnityEngine;

/// <summary>
/// Spawns a particle where the unit was last seen on screen once the unit gets the _DEST suffix.
/// </summary>
public class DestructionParticle : MonoBehaviour
{

    public GameObject particle; // the particle to instantiate
    public GameObject unit; // the unit to avoid instantiating on

    private Vector3 lastValidLocation; // the last location of the unit that won't fall outside of the screen

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (particle != null && unit.name.EndsWith("_DEST"))
        {
            ObjectPoolManager.CreatePooledParticle(particle, lastValidLocation, transform.rotation, 1f);
            // Removes only this component, so the particle is spawned just once.
            Destroy(this);
        }
        else
        {
            // store the last valid location of the unit
            if (unit.transform.position.x < 9000f)
                lastValidLocation = unit.transform.position;
        }
    }
}
