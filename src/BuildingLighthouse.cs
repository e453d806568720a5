/*
 * Lighthouse building that, when it starts at level 1, spawns a particle effect as a child with
 * reset local position, scale and rotation, and hides that effect once an upgrade finishes.
 */
using UnityEngine;


public class BuildingLighthouse : Building 
{
	public GameObject lighthouseParticle;
	GameObject lighthouseParticleInstance;
	
	public override void Start ()
	{
		base.Start ();
		
		// Paired with the removal in OnDestroy, so the handler does not outlive this object.
		onUpgradeFinished += OnUpgradeFinished;
		
		
		if (Level == 1)
		{
			if (lighthouseParticle)
			{
				GameObject go = (GameObject)GameObject.Instantiate(lighthouseParticle);
				if (go)
				{
					go.transform.parent = gameObject.transform;
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
					go.transform.localRotation = Quaternion.identity;
					
					lighthouseParticleInstance = go;
				}
			}
		}
	}
	
	public override void OnDestroy ()
	{
		base.OnDestroy ();
		
		
		onUpgradeFinished -= OnUpgradeFinished;
	}
	
	void OnUpgradeFinished(Building building)
	{
		if (lighthouseParticleInstance)
		{
			lighthouseParticleInstance.SetActive(false);
		}
	}
}
