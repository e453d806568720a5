/*
 * Leaves this object active only in development builds and hides it otherwise.
 */
using UnityEngine;

public class DisableIfNotDevelopment : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(Config.IsDevelopmentBuild());
    }
}
