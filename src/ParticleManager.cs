/*
 * Persistent singleton that plays particle effects by resource path. The first request loads and
 * instantiates the prefab, emits from its ParticleSystem and caches it; later requests emit from
 * the cached system directly. The cache is emptied whenever a level loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleManager : MonoBehaviour
{
    private static ParticleManager _instance; // singleton class

    public static ParticleManager sharedInstance
    {
        get { return _instance; }
    }

    private Dictionary<string, ParticleSystem> _effects = new Dictionary<string, ParticleSystem>(StringComparer.Ordinal);

    void Awake()
    {
        // A second manager destroys its own object, so the first one stays the shared instance.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        ToolKit.DontDestroyOnLoad(gameObject);
    }

    private void EmitEffect(ParticleSystem ps, Vector3 pos, Vector3 dir, float size)
    {
        // A negative size means use the system's own start size; each particle lives one second
        // longer than the system duration.
        float startSize = size < 0f ? ps.startSize : size;
        ps.Emit(pos, dir, startSize, ps.duration + 1f, ps.startColor);
    }

    void OnLevelWasLoaded(int i)
    {
        _effects.Clear();
    }

    /// <summary>
    /// Default -1 selects the prefab's start size; returns false when the resource is missing or
    /// has no ParticleSystem.
    /// </summary>
    public bool SpawnParticle(string path, Vector3 pos, Vector3 dir, float startSize = -1)
    {
        ParticleSystem effect = null;
        if (_effects.TryGetValue(path, out effect))
        {
            EmitEffect(effect, pos, dir, startSize);
            return true;
        }

        UnityEngine.Object o = Resources.Load(path);
        if (o == null)
        {
            Debug.LogError("filename points to a missing resource! " + path);
            return false;
        }

        var go = Instantiate(o, Vector3.zero, Quaternion.identity) as GameObject;
        if (go == null)
            return false;

        effect = go.GetComponent(typeof(ParticleSystem)) as ParticleSystem;

        ParticleManagerReady readyCheck = go.GetComponent<ParticleManagerReady>();

        if (effect != null)
        {
            float startSize2 = startSize < 0f ? effect.startSize : startSize;
            EmitEffect(effect, pos, dir, startSize2);

            _effects.Add(path, effect);
            return true;
        }
        return false;
    }

}
