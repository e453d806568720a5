// Stand-in for the Unity engine: 2D physics, of which the scripts only name the 2D collider type.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }
}
