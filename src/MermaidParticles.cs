using UnityEngine;

/// <summary>
/// The flash effect of the mermaid statue: its child particle systems play while the flash shows.
/// </summary>
public class MermaidParticles : MonoBehaviour
{
	public void ShowFlash()
	{
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].gameObject.SetActive(true);
			systems[i].Play();
		}
	}

	public void HideFlash()
	{
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].Stop();
			systems[i].gameObject.SetActive(false);
		}
	}
}
