using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Quad-shaped landing area for crew drops; the last enabled instance is reachable through the
/// static instance field.
/// </summary>
public class SpawnZone : MonoBehaviour
{
    public static SpawnZone instance;

    private Transform _cachedTransform;
    /// <summary>
    /// Caches the component on first read; Unity's overloaded bool check also refetches it after
    /// the cached reference is destroyed.
    /// </summary>
    public Transform cachedTransform { get{
            if(!_cachedTransform)
            {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }}

    private GameObject _cachedGameObject;
    public GameObject cachedGameObject { get{
            if(!_cachedGameObject)
            {
                _cachedGameObject = gameObject;
            }
            return _cachedGameObject;
        }}

    private List<Transform> m_Vertices = new List<Transform>();

    void Awake()
    {
        // The zone's corners are its child objects, in the order of their names.
        foreach (Transform corner in cachedTransform)
        {
            m_Vertices.Add(corner);
        }
        m_Vertices.Sort(VertexSort);
    }

    void OnEnable()
    {
        instance = this;
        GameManager.onChangedFromVisitToAttack += HandleChangedFromVisitToAttack;
    }
    
    void OnDisable()
    {
        // Clears the static only if it still points here, so disabling an older zone after a newer
        // one enabled keeps the newer reference.
        if(instance == this)
        {
            instance = null;
        }
        GameManager.onChangedFromVisitToAttack -= HandleChangedFromVisitToAttack;
    }
    
    private void HandleChangedFromVisitToAttack ()
    {
        // The zone is shown only once a visit turns into an attack.
        SetVisible(true);
    }
    
    private static int VertexSort(Transform a, Transform b)
    {
        return a.name.CompareTo(b.name);
    }
    
    public void SetVisible(bool visible)
    {
        GetComponent<Renderer>().enabled = visible;
    }
    
    /// <summary>
    /// Even-odd ray cast on the XZ plane; Y is ignored, so height never affects the result.
    /// </summary>
    public bool IsPointInside(Vector3 a)
    {
        // Fewer than four vertices is treated as a broken setup and counts as outside.
        if (m_Vertices.Count < 4)
        {
            Debug.LogError("Spawnzone has invalid vertices. Can't get nearest vertex");
            return false;
        }
        
        // j trails i by one and starts at the last vertex, so the closing edge from last back to
        // first is tested too.
        int j = m_Vertices.Count - 1;
        bool oddNodes = false;

        for (int i = 0; i < m_Vertices.Count; i++)
        {
            var vi = m_Vertices[i].position;
            var vj = m_Vertices[j].position;
            
            // Half-open z test keeps a vertex shared by two edges from being counted twice, and
            // skips horizontal edges, so the division below never has a zero divisor.
            if (vi.z <= a.z && a.z < vj.z ||
                vj.z <= a.z && a.z < vi.z)
            {
                // Toggles when the crossing lies at larger x than the point; an odd total means
                // inside.
                if (a.x < ((vj.x - vi.x)*(a.z - vi.z)/(vj.z - vi.z) + vi.x))
                {
                    oddNodes = !oddNodes;
                }
            }
            
            j = i;
        }

        return oddNodes;
    }
    
    /// <summary>
    /// Returns the nearest point on the outline by XZ distance, comparing the projection onto each
    /// consecutive vertex pair.
    /// </summary>
    public Vector3 PointOnEdge(Vector3 a)
    {
        if (m_Vertices.Count < 4)
        {
            Debug.LogError("Spawnzone has invalid vertices. Can't get nearest vertex");
            // Falls back to the zone origin instead of a point on the outline.
            return cachedTransform.position;
        }

        // If no edge is checked, Vector3.zero comes back; callers test for zero and then use the
        // zone origin.
        var closestPoint = Vector3.zero;
        var min = float.PositiveInfinity;

        // Edges are created this way because vertices are not sorted in Unity
        var half = m_Vertices.Count / 2;

        // Create first half of edges
        for (int i = 1; i < half; i++) 
        {
            var p1 = m_Vertices[i - 1].position;
            var p2 = m_Vertices[i].position;
            var projectedPoint = ProjectPointOnLineSegment(p1, p2, a);
            var thisDist = ToolKit.SqrDistance2D(projectedPoint, a);
            
            if (thisDist < min)
            {
                closestPoint = projectedPoint;
                min = thisDist;
            }
        }
        
        // Create second half of edges
        for (int i = half; i < m_Vertices.Count; i++)
        {
            var p1 = m_Vertices[i - 1].position;
            var p2 = m_Vertices[i].position;
            var projectedPoint = ProjectPointOnLineSegment(p1, p2, a);
            var thisDist = ToolKit.SqrDistance2D(projectedPoint, a);
            
            if (thisDist < min)
            {
                closestPoint = projectedPoint;
                min = thisDist;
            }
        }
        
        return closestPoint;
    }

    /// <summary>
    /// Runs the two halves of the edge list as separate searches; the first loop stops before the
    /// pair at index half-1 to half, and the second starts one past it.
    /// </summary>
    public Vector4 GetRetreatTargetPoint(Vector3 pos)
    {
        if (m_Vertices.Count < 4)
        {
            Debug.LogError("Spawnzone has invalid vertices. Can't get retreat point.");
            return cachedTransform.position;
        }

        var bestPoint = cachedTransform.position;
        var min = float.PositiveInfinity;

        // Edges are created this way because vertices are not sorted in Unity
        var half = m_Vertices.Count / 2;

        // Create first half of edges
        for (int i = 1; i < half; i++) 
        {
            var t1 = m_Vertices[i - 1];
            var t2 = m_Vertices[i];
            var v1 = t1.position;
            var v2 = t2.position;
            var projectedPoint = ProjectPointOnLineSegment(v1, v2, pos);
            var thisDist = ToolKit.SqrDistance2D(projectedPoint, pos);
            
            if (thisDist < min)
            {
                bestPoint = projectedPoint;
                min = thisDist;
            }
        }

        var bestPoint2 = cachedTransform.position;
        float min2 = float.PositiveInfinity;
        
        // Create second half of edges
        for (int i = half+1; i < m_Vertices.Count; i++)
        {
            var p1 = m_Vertices[i - 1];
            var p2 = m_Vertices[i];
            var v1 = p1.position;
            var v2 = p2.position;
            var projectedPoint = ProjectPointOnLineSegment(v1, v2, pos);
            var thisDist = ToolKit.SqrDistance2D(projectedPoint, pos);
            
            if (thisDist < min2)
            {
                bestPoint2 = projectedPoint;
                min2 = thisDist;
            }
        }

        // Picks the half whose nearest point is farther; when both distances are equal the second
        // half wins.
        return min > min2 ? bestPoint : bestPoint2;
    }

    // Take two points on a line, and another point near the line, create the vector between the first two
    // points and return the point projected along the new vector
    public static Vector3 ProjectPointOnLine(Vector3 a, Vector3 b, Vector3 c)
    {
        // b must be a unit direction, otherwise the dot product is not the distance along the
        // line.
        var v1 = c - a;                                         // get the vector between the first two points
        var result = Vector3.Dot(v1, b);                        // result is the distance from A thru c to make a line
        return a + (b * result);                                // scale the vector and add to point a
    }
    
    // Take two points on a line segment, and another point near the line, create the vector between the first two
    // points and return the point projected along the new vector
    public static Vector3 ProjectPointOnLineSegment(Vector3 a, Vector3 b, Vector3 c)
    {
        // A segment of zero length normalizes to zero, so the projection falls on a and the side
        // test returns 1, giving a.
        var diff = b - a;
        var point = ProjectPointOnLine(a, diff.normalized, c);
        var pointSide = PointOnWhichSideOfLineSegment(a, b, point);

        // If the projected point is between points, return the point
        switch(pointSide)
        {
            // On a line segment
            case 0: return point;
            case 1: return a;
            case 2: return b;
            // The side test only returns 0, 1 or 2.
            default: return Vector3.zero;
        }
    }
    
    // Take two points on a line segment, and point near them and return the side where the points may be found
    // 0 - line, 1 - left, 2 - right
    public static int PointOnWhichSideOfLineSegment(Vector3 lineA, Vector3 lineB, Vector3 point)
    {
        // Dot product not positive means the point lies at or behind lineA; beyond the segment
        // length it lies past lineB.
        var seg = lineB - lineA;
        var v1 = point - lineA;
        var result = Vector3.Dot(v1, seg);

        if (result > 0)
        {
            return (v1.magnitude <= seg.magnitude) ? 0 : 2;
        }
        return 1;
    }
}
