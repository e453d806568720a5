using UnityEngine;

public class RotatingObject : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        // Spins about world up at 90 degrees per second, independent of frame rate.
        gameObject.transform.Rotate(Vector3.up, 90 * Time.deltaTime);
	}
}
