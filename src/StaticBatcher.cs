/*
 * Unity component whose single MergeOnParent flag starts as false.
 */
using UnityEngine;

public class StaticBatcher : MonoBehaviour
{
    public bool MergeOnParent = false;
}
