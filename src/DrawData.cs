/// <summary>
/// One draw of the builders draw, by draw id: the number of builders it frees.
/// </summary>
public class DrawData
{
	public int activeDrawId;
}
