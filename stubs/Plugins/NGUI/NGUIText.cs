// Stands in for NGUI's NGUIText: only its text alignment enum is used.
public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Center = 2,
	}
}
