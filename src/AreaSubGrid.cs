using System;
using UnityEngine;

/// <summary>
/// A rectangle of cells on the AreaGrid: origin is the lower corner in cells (x and z of the world
/// go to x and y), gridWidth and gridHeight its size in cells. Grid blockers keep a list of them;
/// buildings get one for their footprint, with id set to the building's id hash.
/// </summary>
[Serializable]
public class AreaSubGrid
{
	public Vector2 origin;
	public int gridWidth;
	public int gridHeight;
	public bool useGrid = true;
	public int id;

	public AreaSubGrid()
	{
	}

	public AreaSubGrid(Vector2 origin, int gridWidth, int gridHeight)
	{
		this.origin = origin;
		this.gridWidth = gridWidth;
		this.gridHeight = gridHeight;
	}

	/// <summary>
	/// True when the two rectangles share at least one cell.
	/// </summary>
	public bool Intersects(AreaSubGrid other)
	{
		if (other == null)
		{
			return false;
		}
		return origin.x < other.origin.x + other.gridWidth && other.origin.x < origin.x + gridWidth
			&& origin.y < other.origin.y + other.gridHeight && other.origin.y < origin.y + gridHeight;
	}
}
