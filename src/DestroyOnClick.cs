using UnityEngine;

public class DestroyOnClick : MonoBehaviour
{

    public GameObject[] toDestroy; // array of objects to be destroyed

    void OnClick()
    {

        // A null entry is passed to Destroy; no check is made here.
        for (int i = 0; i < toDestroy.Length; i++)
        {
            Destroy(toDestroy[i]);
        }
    }
}
