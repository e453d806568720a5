/*
 * Component settings: a base render queue, defaulting to Transparent, plus an integer offset; the
 * enum values follow Unity's built-in queue numbers.
 */
using UnityEngine;

public class SurfaceRenderQueu : MonoBehaviour
{
    public SurfaceRenderQueu.RenderQueu BaseRenderQueu = SurfaceRenderQueu.RenderQueu.Transparent;

    public int RenderQueuOffset;

    public enum RenderQueu
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        Transparent = 3000,
        Overlay = 4000
    }
}
