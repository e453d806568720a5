/// <summary>
/// Two shadow map modes for light shafts: Dynamic at 0, Static at 1.
/// </summary>
public enum LightShaftsShadowmapMode
{
    Dynamic,
	Static
}
