/*
 * Builds a flat two-row strip mesh from a list of transforms. The vertices are placed relative to
 * this object, and the UVs step by one unit per grid cell. The component runs in edit mode but
 * disables itself on Start.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CreatePlanarMesh : MonoBehaviour
{
	public bool GenerateMesh = false;
	public bool Reset = false;
	public bool bContiniousUpdate;

	public bool flipNormal = false;

	private List<Transform> points = new List<Transform>();

	void Start()
	{
		enabled = false;
	}

	private Mesh GenerateMeshFromTransform(Mesh mesh)
	{
		if (mesh == null)
		{
			mesh = new Mesh();
		}

		// For example, 8 points give w = 4 and h = 2, so the grid is 4 by 2. Fewer than 4
		// points give a grid with no faces.
		int w = points.Count / 2;
		int h = 2;


		//Vertices    
		List<Vector3> v = new List<Vector3>(w * h);
		List<Vector2> uv = new List<Vector2>(w * h);
		int verts = 0;
		for (int i = 0; i < h; i++)
		{
			for (int j = 0; j < w; j++)
			{
				// The first w points form row 0 and the next w form row 1. With an odd count, for
				// example 5 points, w is 2 and the last point is left out.
				v.Add(points[verts++].position - transform.position);
				uv.Add(new Vector2(j, i));
			}
		}

		//Indices
		int indicesCount = (points.Count - 1) * (points.Count - 1);
		List<int> indices = new List<int>(indicesCount * 6);

		for (int i = 0; i < h - 1; i++)
		{
			for (int j = 0; j < w - 1; j++)
			{
				// Each quad is two triangles. flipNormal reverses the winding of both, which turns
				// the face and the recalculated normals the other way.
				if (!flipNormal)
				{
					indices.Add((i * w) + j);
					indices.Add(((i + 1) * w) + j);
					indices.Add((i * w) + j + 1);

					indices.Add(((i + 1) * w) + j);
					indices.Add(((i + 1) * w) + j + 1);
					indices.Add((i * w) + j + 1);
				}
				else
				{
					indices.Add((i * w) + j + 1);
					indices.Add(((i + 1) * w) + j);
					indices.Add((i * w) + j);

					indices.Add((i * w) + j + 1);
					indices.Add(((i + 1) * w) + j + 1);
					indices.Add(((i + 1) * w) + j);
				}
			}
		}

		//Update mesh
		mesh.vertices = v.ToArray();
		mesh.triangles = indices.ToArray();
		mesh.uv = uv.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.Optimize();
		mesh.MarkDynamic(); //Optimization for frequently changing meshes

		return mesh;
	}
}
