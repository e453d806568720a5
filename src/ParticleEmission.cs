/*
 * Emits one particle at a time from the attached ParticleSystem at a fixed rate, starting on Start
 * and running until EndEmission clears the flag the coroutine loop checks.
 */
using UnityEngine;
using System.Collections;

public class ParticleEmission : MonoBehaviour
{
    private bool _isEmitting = false;
    private ParticleSystem _particleSystem;
    public int ParticlesPerSecond = 3;

    // Use this for initialization
    void Start()
    {
        StartEmission();
    }

    public void StartEmission()
    {
        if (_isEmitting)
            return;

        _isEmitting = true;
        _particleSystem = GetComponent<ParticleSystem>();
        StartCoroutine(EmitRoutine());
    }

    public void EndEmission()
    {
        _isEmitting = false;
    }

    IEnumerator EmitRoutine()
    {
        // The interval is fixed once per run: 3 per second gives about 0.33 s.
        WaitForSeconds wait = new WaitForSeconds(1f / ParticlesPerSecond);
        while (_isEmitting)
        {
            _particleSystem.Emit(1);
            yield return wait;
        }
    }
}
