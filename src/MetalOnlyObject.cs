/*
 * Turns its object off when Metal is reported unsupported.
 */
using UnityEngine;

public class MetalOnlyObject : MonoBehaviour 
{
	[Tooltip("Remove object if Metal not supported")]
	public bool remove = true;

	private void OnEnable()
	{
		if(QualitySetter.Instance && !QualitySetter.Instance.MetalSupported)
		{
			gameObject.SetActive(false);
			if(remove && Application.isPlaying)
			{
				// Destruction happens only in play mode; in the editor the object just stays
				// inactive.
				Destroy(gameObject);
			}
		}
	}
}
