using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeIconHandler : MonoBehaviour 
{
	public ParticleSystem m_UpgradeIconParticle;
	
	/// <summary>
	/// A HashSet, so adding the same transform twice still emits one particle per tick.
	/// </summary>
	HashSet<Transform> positions = new HashSet<Transform>();
	
	public float time = 1;
	
	/// <summary>
	/// Color takes 0–1 floats, so these components far above 1 go out of the usual colour range.
	/// </summary>
	Color emitColor = new Color(32, 32, 32, 127);

	private void Start()
	{
		StartCoroutine(EmitRoutine());	
	}
	
	public void AddPosition(Transform _t)
	{
		positions.Add(_t);
	}
	
	public void RemovePosition(Transform _t)
	{
		positions.Remove(_t);
	}
	
	private IEnumerator EmitRoutine()
	{
		while(true)
		{	
			if(m_UpgradeIconParticle)
			{
				foreach(Transform _t in positions)
				{				
					// Destroyed transforms compare equal to null in Unity and are skipped.
					if(_t == null)//If parenting the Upgrade icon to (for ex) the Stronghold then at on the UpCastle method in BuildingInfo we have to remove this Transform, but the UpCastle is called from the scene loaded by Stronghold -> error 
						continue;
					
					// One particle per position, with a lifetime of time seconds.
					m_UpgradeIconParticle.Emit(_t.position, Vector3.zero, 1f, time, emitColor);
				}
			}
			// Emits every half lifetime, so with time 1 a new particle appears each 0.5 s and two
			// overlap at each spot.
			yield return Yielders.Get(time * 0.5f);
		}
	}			
}
