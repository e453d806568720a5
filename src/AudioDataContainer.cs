/*
 * A component whose only state is a public, inspector-serialized list of resource name strings.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioDataContainer : MonoBehaviour
{
	public List<string> AllAudioResources;
}
