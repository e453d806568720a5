using UnityEngine;

[AddComponentMenu("Camera-Control/RtsCamera-RtsEffectsUpdater")]
public class RtsEffectsUpdater : MonoBehaviour
{
	// internal
	private RtsCamera m_Camera;

	// Use this for initialization
	void Start()
	{
		m_Camera = this.GetComponent<RtsCamera>();

		// Without an RtsCamera, Update stops being called at all.
		if (m_Camera == null)
		{
			enabled = false;
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (m_Camera == null)
			return;
	}
}
