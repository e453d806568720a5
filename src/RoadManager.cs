/*
 * Builds straight spline roads between pairs of buildings. A pair must be at exactly the same
 * height, must not include a wall or wall corner, and must have a clear raycast between them. Each
 * road is a new GameObject with a SplineCreator given four evenly spaced waypoints. It is recorded
 * with its two buildings in roadList, and CheckNewBuilding uses that list to skip pairs already
 * joined in either order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RoadManager : MonoBehaviour {

    private List<Building> listBuilding = new List<Building>();
    /// <summary>
    /// One entry for each road built, used to avoid joining the same two buildings twice.
    /// </summary>
    private List<RoadPair> roadList = new List<RoadPair>();

    private struct RoadPair
    {
        public Building b1;
        public Building b2;
        public GameObject road;
    }


	// Use this for initialization
	void Start () {
        // Deactivates its own GameObject as soon as it starts, so Update does not run until
        // something activates it again.
        gameObject.SetActive(false);
	}

    void RoadManagement()
    {
        RoadPair rp = new RoadPair();
        Vector3[] wayPoints = new Vector3[4];
        // The copy loses its first element on each outer step, so the inner loop sees only later
        // buildings and each unordered pair is tried once. For [A,B,C]: A with B and C, then B
        // with C, then C with none.
        List<Building> tempListBuilding = listBuilding.GetRange(0, listBuilding.Count);
        foreach (Building building in listBuilding)
        {
            tempListBuilding.RemoveAt(0);
            foreach (Building building2 in tempListBuilding)
            {
                if (building == building2) continue;
                if (building.GetComponent(typeof(BuildingWall)) != null || building2.GetComponent(typeof(BuildingWall)) != null) continue;
                if (building.GetComponent(typeof(BuildingWallCorner)) != null || building2.GetComponent(typeof(BuildingWallCorner)) != null) continue;
                Vector3 vec1 = building.transform.position;
                // Exact float comparison, so buildings whose heights differ even slightly are
                // never joined.
                if (vec1.y != building2.transform.position.y) continue;
                                if (!CheckRaycastPath(building, building2)) continue;
                var startBuilding = building.GetComponent(typeof(Collider)); //start of the road
                rp.b1 = building;
                rp.b2 = building2;
                rp.road = new GameObject("SplineRoad");
                rp.road.AddComponent(typeof(SplineCreator));
                var road1 = rp.road.GetComponent(typeof(SplineCreator)) as SplineCreator;
                for (int i = 0; i < 4; i++)
                {
                    // Points at 0, 1/3, 2/3 and all of the way from building to building2. For
                    // (0,0,0) to (9,0,0) this gives x = 0, 3, 6 and 9.
                    wayPoints[i] = building.transform.position + ((building2.transform.position - building.transform.position) / 3 * i);
                    road1.AddWayPoint(wayPoints[i], 0.7f);

                }
                road1.CreateRoad();

                // RoadPair is a struct, so Add stores a copy, and overwriting rp for the next pair
                // leaves stored entries unchanged.
                roadList.Add(rp);

            }

        }

    }


    /// <summary>
    /// Casts a ray from start toward end, both raised by one unit. It fails only if the first
    /// collider hit belongs to some object other than end; hitting nothing counts as a clear path.
    /// </summary>
    bool CheckRaycastPath(Building start, Building end)
    {
        Vector3 pos1 = start.transform.position;
        Vector3 pos2 = end.transform.position;
        pos1.y += 1.0f;
        pos2.y += 1.0f;
        Vector3 dir = pos2-pos1;
        RaycastHit hit;


        // The ray length equals the gap between the two points, so anything beyond end is ignored.
        if (Physics.Raycast(pos1, dir, out hit, Vector3.Distance(pos1, pos2)))
        {

            if (hit.collider.gameObject != end.gameObject)
                return false;

        }

        return true;
    }


    /// <summary>
    /// Same pairing as RoadManagement over the given list, but a pair already present in roadList
    /// gets no new road.
    /// </summary>
    void CheckNewBuilding( List<Building> newList)
    {
        RoadPair rp = new RoadPair();
        Vector3[] wayPoints = new Vector3[4];
        List<Building> tempListBuilding = newList.GetRange(0, newList.Count);
        foreach (Building building in newList)
        {
            tempListBuilding.RemoveAt(0);
            foreach (Building building2 in tempListBuilding)
            {
                if (building == building2) continue;
                if (building.GetComponent(typeof(BuildingWall)) != null || building2.GetComponent(typeof(BuildingWall)) != null) continue;
                if (building.GetComponent(typeof(BuildingWallCorner)) != null || building2.GetComponent(typeof(BuildingWallCorner)) != null) continue;
                Vector3 vec1 = building.transform.position;
                if (vec1.y != building2.transform.position.y) continue;
                if (!CheckRaycastPath(building, building2)) continue;
                bool check = false;
                // A match in either order, b1 to b2 or b2 to b1, counts as an existing road.
                foreach (RoadPair roadPair in roadList)
                {
                    if (roadPair.b1 == building && roadPair.b2 == building2)
                    { check = true; break; }
                    else if (roadPair.b2 == building && roadPair.b1 == building2)
                        check = true;
                }

                if (check) continue;
                var startBuilding = building.GetComponent(typeof(Collider)); //start of the road
                rp.b1 = building;
                rp.b2 = building2;
                rp.road = new GameObject("SplineRoad");
                rp.road.AddComponent(typeof(SplineCreator));
                var road1 = rp.road.GetComponent(typeof(SplineCreator)) as SplineCreator;
                for (int i = 0; i < 4; i++)
                {
                    wayPoints[i] = building.transform.position + ((building2.transform.position - building.transform.position) / 3 * i);
                    road1.AddWayPoint(wayPoints[i], 0.7f);

                }
                road1.CreateRoad();

                roadList.Add(rp);

            }

        }


    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
