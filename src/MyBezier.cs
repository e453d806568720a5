using UnityEngine;

public class MyBezier
{
	
	Vector3[] points;
	
	// Constructor of the Original Bezier	
	public MyBezier(FlythoughWaypoint[] waypointu) {
		// Points are copied once, so later waypoint moves do not change this curve.
		points = new Vector3[waypointu.Length];
		for(int i = 0 ; i< waypointu.Length ; i++) points[i] = waypointu[i].CurrentPosition;			
		
	
	}
	
	
	public Vector3 GetPointAtTime(float t){
		
		return customBezierCurved(t);
		
		
	}
	
	// Used for Custom Cureed bezier
	private Vector3 customBezierCurved(float t){
		
		// Splits t (0..1) across all points as a closed loop. With 4 points and t = 0.6: 2.4, so
		// segment 2 with local e = 0.4.
		int tix = (int)(t * points.Length);
		float e = t * points.Length - tix;
		
		// At t = 1 the index would equal the count, so it wraps to the start of segment 0,
		// closing the loop.
		if (tix == points.Length)
			tix = 0;
		
		// Four neighbours, wrapped past the end. Segment 2 of 4 uses points 2, 3, 0, 1 and draws
		// between points 3 and 0.
		Vector3 q0a = points[normalizePoints(tix , points.Length)];
		Vector3 q1a = points[normalizePoints(tix+1 , points.Length)];
		Vector3 q2a = points[normalizePoints(tix+2 , points.Length)];
		Vector3 q3a = points[normalizePoints(tix+3 , points.Length)];
		// Inner control points come from each neighbour pair's difference scaled by about 1/6, so
		// neighbouring segments join smoothly.
		Vector3 pta = q1a + (q2a - q0a) * 0.166f;
		Vector3 ptb = q2a - (q3a - q1a) * 0.166f;
		
		
		return cubicCurve(e,q1a,pta,ptb,q2a);
	}
	// Normalize Point to avoid error.
	private int normalizePoints(int input , int pLength) {
		
		// Only wraps indices at or above the length.
		if(input >= pLength) {	
			return input % pLength;
		}
		
		return input;
	}
	
	//The Formula of cubicCurve.
	private Vector3 cubicCurve(float t ,Vector3 p0 ,Vector3 p1 ,Vector3 p2 ,Vector3 p3){	
		float u = (float)1 - t;

		Vector3 sc =  CNi (3, 0) * Mathf.Pow (u, 3) * Mathf.Pow (t, 0) * p0;
		sc += CNi (3, 1) * Mathf.Pow (u, 2) * Mathf.Pow (t, 1) * p1;
		sc += CNi (3, 2) * Mathf.Pow (u, 1) * Mathf.Pow (t, 2) * p2;
		sc += CNi (3, 3) * Mathf.Pow (u, 0) * Mathf.Pow (t, 3) * p3;


		return sc;
	}
	
	//Plain method to get points.
	private Vector3 GetBezierPoint (float t, Vector3[] points) {
		Vector3 sc = Vector3.zero;
		float u = (float)1 - t;
		for (int i = points.Length-1, j = 0; j <= i; j++) {
			sc += CNi (i, j) * Mathf.Pow(u, i - j) * Mathf.Pow(t, j) * points[j];
		}
		return sc;
	}
	
	/// <summary>
	/// Binomial coefficient n choose i, with 0 outside 0..n. Uses the smaller of i and n-i:
	/// CNi(3,2) becomes CNi(3,1) = 3/1 = 3.
	/// </summary>
	private float CNi(int n, int i) {
		if (i < 0 || i > n)
			return 0;
		if (i > n / 2)
			i = n - i;
		return (float)CombAC(n, i) / (float)fact(i);
	}
	
	/// <summary>
	/// Factorial calculation.
	/// </summary>
	private int fact(int n) {
		// fact(0) = 1, fact(3) = 3*2 = 6.
		if (n == 0)
			return 1;
		int result = n;
		for (n--; n > 1; n--)
			result *= n;
		return result;
	}
	
	/// <summary>
	/// Falling product of c terms from a: CombAC(3,2) = 3*2 = 6.
	/// </summary>
	private int CombAC(int a, int c) {
		int result = 1;
		for (int i = 0; i < c; i++, a -= 1) {
			result *= a;
		}
		return result;
	}
}
