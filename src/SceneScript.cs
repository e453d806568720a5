/*
 * Unity component that tags its GameObject with an integer sceneId.
 */
using UnityEngine;

public class SceneScript : MonoBehaviour 
{
    public int sceneId;
}
