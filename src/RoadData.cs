/*
 * Each frame until one is found, at 0.1-second gaps, it looks on the parent object for a
 * SplineCreator or ShipPathCreator. It sets unique whenever the SplineCreator is absent. The
 * object must have a parent, or the lookup throws.
 */
using UnityEngine;
using System.Collections;

public class RoadData : MonoBehaviour {

    private SplineCreator splineCreator;
    private ShipPathCreator spc;
    private bool unique = false;

    public float Width = 2.0f;

	// Use this for initialization
	void Start () {
        StartCoroutine(RoadConnect());
	}
	
    IEnumerator RoadConnect()
    {
        do
        {
            splineCreator = transform.parent.gameObject.GetComponent<SplineCreator>();
            spc = transform.parent.gameObject.GetComponent<ShipPathCreator>();
            if (splineCreator == null)
                unique = true;
            yield return new WaitForSeconds(0.1f);
        }
        while (splineCreator == null && spc == null);
    }
}
