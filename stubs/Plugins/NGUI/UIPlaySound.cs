// Stands in for NGUI's UIPlaySound: plays its clip through NGUITools.PlaySound when the object is
// clicked (the OnClick message, see UICamera.Release); the engine stand-in plays nothing.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
	[Range(0f, 1f)] public float volume = 1f;
	[Range(0f, 2f)] public float pitch = 1f;

	void OnClick ()
	{
		if (enabled) NGUITools.PlaySound(audioClip, volume, pitch);
	}
}
