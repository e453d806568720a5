/*
 * Spawns a particle effect at an offset from the parent through the shared ParticleManager when an
 * animation event fires. The prefab path is cut down to a Resources-relative name without an
 * extension. A critical hit first tries a variant whose name has a "Critical" suffix and falls
 * back to the plain effect when that spawn reports failure.
 */
using UnityEngine;

public class ActionSpawnParticle : AnimAction
{
	public string ParticleFilePathName = string.Empty;
    public Vector3 rotation = Vector3.zero;
    public Vector3 offset = Vector3.zero;

    bool isCritical;

	public ActionSpawnParticle(GameObject _parent, bool addEvent = true)
		: base(_parent, true)
	{
        if (ParticleFilePathName.Contains("Resources"))
        {
            // Drops everything up to and including the "Resources" folder and the separator after
            // it, so "Assets/Resources/FX/Hit.prefab" becomes "FX/Hit.prefab".
            ParticleFilePathName = ParticleFilePathName.Remove(0, ParticleFilePathName.LastIndexOf("Resources") + 10);
        }

        if (ParticleFilePathName.Contains(".prefab"))
        {
            // Cuts the extension at the last dot, so "FX/Hit.prefab" becomes "FX/Hit".
            ParticleFilePathName = ParticleFilePathName.Remove(ParticleFilePathName.LastIndexOf('.'));
        }
	}

    public void SetCritical(bool isCritical)
    {
        this.isCritical = isCritical;
    }

	public override void Do()
	{
        if (Parent == null)
        {
            Debug.LogError("AnimAction is missing parent! FIX ME", this);
            return;
        }

		if(!ParticleManager.sharedInstance) return;// half-ass catch for particles that don't show because the event called them after this instance was destroyed
		
		base.Do();

        // The same trimming runs here so that a path set after construction is reduced too, and on
        // a path already trimmed neither test matches.
        if (ParticleFilePathName.Contains("Resources"))
        {
            ParticleFilePathName = ParticleFilePathName.Remove(0, ParticleFilePathName.LastIndexOf("Resources") + 10);
        }

        if (ParticleFilePathName.Contains(".prefab"))
        {
            ParticleFilePathName = ParticleFilePathName.Remove(ParticleFilePathName.LastIndexOf('.'));
        }

        if (string.IsNullOrEmpty(ParticleFilePathName))
        {
            Debug.LogError("Did not set the path for anim event correctly");
            return;
        }

        string particlePath = ParticleFilePathName;
        // For example, "FX/Hit" becomes "FX/HitCritical".
        if (isCritical)
			particlePath += "Critical";

		Transform parentTransform = Parent.transform;

        // The rotation is applied as Euler angles to the parent's forward direction, and the
        // offset is read in the parent's local space.
        Vector3 forward = Quaternion.Euler(rotation) * parentTransform.forward;
		Vector3 position = parentTransform.TransformPoint(offset);
		bool hasCriticalEffect = ParticleManager.sharedInstance.SpawnParticle(particlePath, position, forward, -1);

		// Only a critical hit whose variant spawn returned false gets the plain effect as a
		// fallback.
		if(!hasCriticalEffect && isCritical )
		{
			ParticleManager.sharedInstance.SpawnParticle(ParticleFilePathName, position, forward, -1);
		}
    }
}
