/*
 * Unity component whose only state is the public isProto flag.
 */
using UnityEngine;

public class LightmapDataPrototype : MonoBehaviour
{
    public bool isProto;
}
