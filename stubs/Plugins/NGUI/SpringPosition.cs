// Stands in for NGUI's SpringPosition: the component that springs an object to a position. The
// game only switches it off, so it carries no motion here.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
}
