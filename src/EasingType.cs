/// <summary>
/// How Spline.Interp spreads the path parameter t over the path.
/// </summary>
public enum EasingType
{
	Linear,
	SineInOut
}
