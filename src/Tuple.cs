/// <summary>
/// A pair of values that can be changed in place. It lives in the global namespace, so it is the
/// Tuple with two type arguments that the game's files see, even those that import System.
/// </summary>
public class Tuple<T1, T2>
{
	public Tuple(T1 first, T2 second)
	{
		First = first;
		Second = second;
	}

	public T1 First { get; set; }

	public T2 Second { get; set; }

	public override string ToString()
	{
		return "(" + First + ", " + Second + ")";
	}
}
