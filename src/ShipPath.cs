/*
 * Samples a spline path at three points per waypoint. It can find the sample nearest a position,
 * and later calls to GetNextPoint walk forward from that sample and wrap back to the start.
 */
using UnityEngine;

public class ShipPath
{
	public Spline.Path WayPoints;

	private int nearest_point = 0;
	private int number_of_points = 0;

	public ShipPath(Spline.Path WayPoints)
	{ 
		this.WayPoints = WayPoints;
		Construct();
	}

	private void Construct()
	{
		number_of_points = this.WayPoints.Length * 3;
	}

	public Vector3 GetNearesPoint(Vector3 point)
	{ 
		
		float distance;
		
		float min = Mathf.Infinity;
		
		for(int i = 1; i <= number_of_points; i++)
		{
			
			distance = Vector3.Distance(point, Spline.Interp(WayPoints, (float)i/(float)number_of_points, EasingType.Linear));
			
			
			if(min > distance)
			{
				
				min = distance;
				
				// Stores i+1: with 12 samples and the nearest at i=5, t=5/12 is returned and
				// GetNextPoint then yields t=6/12.
				nearest_point = i+1;
				
			}
		}

		return Spline.Interp(WayPoints, (float)(nearest_point - 1f)/number_of_points, EasingType.Linear);
	}

	public Vector3 GetNextPoint()
	{ 
		
		Vector3 nextpoint;
		
		nextpoint = Spline.Interp(WayPoints, (float)nearest_point/number_of_points, EasingType.Linear);
		
		
		if(nearest_point <= number_of_points)
		{

			nearest_point += 1;

			
		}	
		
		else
		{ 
			
			nearest_point = 1;

		}	

		return nextpoint;
	}
}
