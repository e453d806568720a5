/*
 * Spawns a particle effect at the parent's position, using the path given in Filename.
 */
using System;
using UnityEngine;

public class EventSpawnParticle : ObjectEventBase
{
	public override void Do(UnityEngine.Object Param)
	{
		if (this.Parent == null)
		{
			Debug.LogError("AnimAction is missing parent! FIX ME", this);
			return;
		}
		base.Do(Param);
		if (string.IsNullOrEmpty(this.Filename))
		{
			Debug.LogError("Did not set the path for anim event correctly");
			return;
		}
		// Reduces an asset path to a Resources-relative name and stores it back in Filename.
		// "Assets/Resources/FX/Spark.prefab" becomes "FX/Spark.prefab" (the 9 letters plus the
		// slash are removed), and then "FX/Spark".
		if (this.Filename.Contains("Resources"))
		{
			this.Filename = this.Filename.Remove(0, this.Filename.LastIndexOf("Resources") + 10);
		}
		if (this.Filename.Contains(".prefab"))
		{
			this.Filename = this.Filename.Remove(this.Filename.LastIndexOf('.'));
		}
		if (ParticleManager.sharedInstance)
		{
			ParticleManager.sharedInstance.SpawnParticle(this.Filename, this.Parent.transform.position, Vector3.zero, -1f);
		}
	}

	public string Filename;
}
