/// <summary>
/// Per row of the AreaGrid, the number of free cells in a run that ends at the last column
/// aggregated. BlockerManager feeds it one column at a time and reads it as a histogram.
/// </summary>
public class GridCache
{
	private int[] heights;

	public GridCache(int size)
	{
		heights = new int[size];
	}

	public void Clear()
	{
		for (int i = 0; i < heights.Length; i++)
		{
			heights[i] = 0;
		}
	}

	/// <summary>
	/// Adds one column: a free cell lengthens its row's run by one, any other status ends it.
	/// </summary>
	public void Aggregate(AreaGrid.Status[] column)
	{
		for (int y = 0; y < heights.Length; y++)
		{
			if (column != null && y < column.Length && column[y] == AreaGrid.Status.Free)
			{
				heights[y]++;
			}
			else
			{
				heights[y] = 0;
			}
		}
	}

	/// <summary>
	/// The run length of a row; 0 outside the grid.
	/// </summary>
	public int Get(int y)
	{
		if (y < 0 || y >= heights.Length)
		{
			return 0;
		}
		return heights[y];
	}
}
