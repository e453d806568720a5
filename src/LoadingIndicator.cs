/*
 * Spins at Speed degrees per second on unscaled time, so a time scale of zero doesn't stop it.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
  public float Speed = 180f;

  private void Update()
  {
    transform.Rotate(Vector3.forward, -Speed * Time.unscaledDeltaTime);
  }
}
