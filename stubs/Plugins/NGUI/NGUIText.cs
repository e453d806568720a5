// Stands in for NGUI's NGUIText: only its text alignment enum is used.
public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}
}
