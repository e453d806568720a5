using UnityEngine;

/// <summary>
/// Marks an effect prefab as prepared for ParticleManager.
/// </summary>
public class ParticleManagerReady : MonoBehaviour
{
}
