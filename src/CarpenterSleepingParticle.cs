using UnityEngine;

/// <summary>
/// The sleep effect over the carpenter's building, shown while some carpenters are idle.
/// </summary>
public class CarpenterSleepingParticle : MonoBehaviour
{
	public void StartSleep()
	{
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].gameObject.SetActive(true);
			if (!systems[i].isPlaying)
			{
				systems[i].Play();
			}
		}
	}

	public void StopSleep()
	{
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].Stop();
		}
	}
}
