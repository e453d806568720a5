using UnityEngine;

/// <summary>
/// The building grid of the stronghold: gridWidth by gridHeight square cells of sideLength units,
/// starting at origin (x and z). Each cell holds a Status; grid is indexed [x][y].
/// </summary>
public class AreaGrid
{
	public enum Status
	{
		Free,
		Occupied,
		Blocked
	}

	public Vector3 origin;
	public float sideLength;
	public int gridWidth;
	public int gridHeight;
	public Status[][] grid;

	public AreaGrid(Vector3 origin, float sideLength, int gridWidth, int gridHeight)
	{
		this.origin = origin;
		this.sideLength = sideLength;
		this.gridWidth = gridWidth;
		this.gridHeight = gridHeight;

		grid = new Status[gridWidth][];
		for (int x = 0; x < gridWidth; x++)
		{
			grid[x] = new Status[gridHeight];
		}
	}

	/// <summary>
	/// Sets every cell to Free.
	/// </summary>
	public void Reset()
	{
		for (int x = 0; x < grid.Length; x++)
		{
			Status[] column = grid[x];
			for (int y = 0; y < column.Length; y++)
			{
				column[y] = Status.Free;
			}
		}
	}
}
