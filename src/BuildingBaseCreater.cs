/*
 * Builds a procedural base mesh shaped as a rounded rectangle lying in the XZ plane, and the
 * component also runs in the editor. DrawRoundedRect makes the flat top from four quarter-circle
 * fans built by DrawInnerCorner, four edge strips and a centre quad. It then adds three closed
 * bands around the outline: a side wall down to -Height, a narrow ledge at -Height, and an outer
 * rim from -Height up to 2*Height. Every piece appends to shared vertex, UV and index lists, so
 * each index must be computed against the vertex count at the moment its piece was added.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class BuildingBaseCreater : MonoBehaviour {
	/// <summary>
	/// Applied only to the preview object that DrawInnerCorner can create.
	/// </summary>
	public Material BaseMaterial;
	public Bounds bound;
	public int Rounding = 3;
	public float Radius = 0.3f;
	/// <summary>
	/// The side wall drops this far below y=0, and the outer rim rises to twice this above it.
	/// </summary>
	public float Height = 0.025f;

	void Start () {
		if (!Application.isPlaying) {
		}
	}

	/// <summary>
	/// fromAngle is used as the sweep and toAngle as the start angle, both in degrees and clamped
	/// to 0..360. Example: segment 3, fromAngle 90, toAngle 180 gives a step of π/6 and arc points
	/// at π, 7π/6, 4π/3 and 3π/2, with the centre at local index 4.
	/// </summary>
	MeshData DrawInnerCorner(int segment,float r,Vector2 pos,float fromAngle,float toAngle, bool isPreview, int indicesOffset)
	{
		segment = Mathf.Max (segment, 2);

		List<Vector3> verts = new List<Vector3> (segment + 1);
		List<Vector2> uvs = new List<Vector2> (segment+1);
		List<int> tris = new List<int> (segment * 3);

		fromAngle = Mathf.Clamp (fromAngle, 0f, 360f);
		// Dividing by 180 here and multiplying by PI below converts degrees to radians.
		fromAngle /= 180f;
		toAngle = Mathf.Clamp (toAngle, 0f, 360f);
		toAngle /= 180f;

		float angleDivider = fromAngle * Mathf.PI / segment;
		toAngle = toAngle * Mathf.PI;
		for (int i = 0; i < segment + 1; i++) {
			float angle =   i * angleDivider + toAngle;
			float cos = Mathf.Cos(angle);
			float sin = Mathf.Sin(angle);
			verts.Add(new Vector3(r * cos + pos.x, 0, r * sin + pos.y));

			// Maps the unit circle into 0..1 and then scales it by r.
			uvs.Add(new Vector2(cos * 0.5f +0.5f, sin* 0.5f + 0.5f)* r);
		}
		// The centre vertex comes after the segment+1 arc points, so each piece has segment+2
		// vertices.
		verts.Add (new Vector3 (pos.x, 0, pos.y));
		uvs.Add (new Vector2 (0.5f, 0.5f)*r);

		// Fan triangles join the centre to consecutive arc points. The loop stops one pair short
		// and the last triangle is added after it, giving segment triangles in all; for segment 3
		// that is (4,0,1), (4,1,2) and (4,2,3).
		for (int i = 0; i < segment - 1; i++) {
			tris.Add (segment + 1 + indicesOffset);
			tris.Add (i + indicesOffset);
			tris.Add (i + 1 + indicesOffset);
		
		}
		tris.Add (segment + 1 + indicesOffset);
		tris.Add (segment - 1 + indicesOffset);
		tris.Add (segment + indicesOffset);

		// With a zero offset the indices refer to this piece's own vertices, so the lists can form
		// a standalone mesh.
		if (isPreview && indicesOffset == 0) {
			GameObject test = new GameObject("Base");
			MeshFilter mFilter =  (MeshFilter) test.AddComponent (typeof(MeshFilter));
			test.AddComponent (typeof(MeshRenderer));

			Mesh mesh = null;
			mesh = new Mesh ();
			mesh.vertices = verts.ToArray ();
			mesh.uv = uvs.ToArray ();
			mesh.SetIndices (tris.ToArray (), MeshTopology.Triangles, 0);
			
			mFilter.GetComponent<Renderer>().material= BaseMaterial;
			mFilter.mesh = mesh;
			// Turns the flat fan over about the X axis.
			mFilter.transform.Rotate (new Vector3(180.0f,0f,0f));
			
			
		}

		return new MeshData { vert = verts, uv = uvs, tri = tris };
	}

	/// <summary>
	/// halfSize is half the inner rectangle, and width is both the corner radius and the thickness
	/// of the edge strips. The top surface therefore reaches width beyond the inner rectangle on
	/// every side.
	/// </summary>
	Mesh DrawRoundedRect (int rounding, float width, Vector2 halfSize)
	{
		// Keeps the inner rectangle from collapsing to zero size.
		halfSize.x =		Mathf.Max (halfSize.x, 0.01f);
		halfSize.y =		Mathf.Max (halfSize.y, 0.01f);

		List<Vector3> verts = new List<Vector3> (4 * rounding + 20);
		List<Vector2> uvs = new List<Vector2> (4 * rounding + 20);
		List<int> tris = new List<int> (rounding*3*4+30);
		Mesh mesh = null;
		Vector2 onePoint = Vector2.one;
		// The signs run (1,1), (-1,1), (-1,-1), (1,-1), so a start of 90*i sweeps the quadrant
		// facing away from each corner. Each corner adds rounding+2 vertices, which sets the
		// offset; rounding 3 gives offsets 0, 5, 10 and 15.
		for (int i = 0; i < 4; i++) {
			if (i >= 2) {
				onePoint.y = -1;
			}
			if (i == 2 || i == 1) {
				onePoint.x = -1;
			} else {
				onePoint.x = 1;
			}
			MeshData meshData = DrawInnerCorner(rounding,width,Vector2.Scale(halfSize,onePoint),90,90*i,false,i*(rounding+2));

			verts.AddRange(meshData.vert);
			uvs.AddRange(meshData.uv);
			tris.AddRange(meshData.tri);
		}
		// Right edge strip. Each strip adds four vertices and two triangles, indexed back from the
		// current vertex count.
		verts.Add (new Vector3(halfSize.x,0,halfSize.y));
		verts.Add (new Vector3(halfSize.x+width,0,halfSize.y));
		verts.Add (new Vector3(halfSize.x,0,-halfSize.y));
		verts.Add (new Vector3(halfSize.x+width,0,-halfSize.y));
		// UVs for the strips and the centre quad are the halved x and z positions.
		uvs.Add (new Vector2(halfSize.x,halfSize.y)*0.5f);
		uvs.Add (new Vector2(halfSize.x+width,halfSize.y)*0.5f);
		uvs.Add (new Vector2(halfSize.x,-halfSize.y)*0.5f);
		uvs.Add (new Vector2(halfSize.x+width,-halfSize.y)*0.5f);

		tris.Add (verts.Count-4);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-3);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-1);
		tris.Add (verts.Count-3);

		// The left, bottom and top strips repeat this pattern mirrored.
		verts.Add (new Vector3(-halfSize.x-width,0,halfSize.y));
		verts.Add (new Vector3(-halfSize.x,0,halfSize.y));
		verts.Add (new Vector3(-halfSize.x-width,0,-halfSize.y));
		verts.Add (new Vector3(-halfSize.x,0,-halfSize.y));
		uvs.Add (new Vector2(-halfSize.x-width,halfSize.y)*0.5f);
		uvs.Add (new Vector2(-halfSize.x,halfSize.y)*0.5f);
		uvs.Add (new Vector2(-halfSize.x-width,-halfSize.y)*0.5f);
		uvs.Add (new Vector2(-halfSize.x,-halfSize.y)*0.5f);
		tris.Add (verts.Count-4);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-3);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-1);
		tris.Add (verts.Count-3);

		verts.Add (new Vector3(halfSize.x,0,-halfSize.y));
		verts.Add (new Vector3(halfSize.x,0,-halfSize.y-width));
		verts.Add (new Vector3(-halfSize.x,0,-halfSize.y));
		verts.Add (new Vector3(-halfSize.x,0,-halfSize.y-width));
		uvs.Add (new Vector2(halfSize.x,-halfSize.y)*0.5f);
		uvs.Add (new Vector2(halfSize.x,-halfSize.y-width)*0.5f);
		uvs.Add (new Vector2(-halfSize.x,-halfSize.y)*0.5f);
		uvs.Add (new Vector2(-halfSize.x,-halfSize.y-width)*0.5f);
		tris.Add (verts.Count-4);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-3);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-1);
		tris.Add (verts.Count-3);

		verts.Add (new Vector3(halfSize.x,0,halfSize.y+width));
		verts.Add (new Vector3(halfSize.x,0,halfSize.y));
		verts.Add (new Vector3(-halfSize.x,0,halfSize.y+width));
		verts.Add (new Vector3(-halfSize.x,0,halfSize.y));
		uvs.Add (new Vector2(halfSize.x,halfSize.y+width)*0.5f);
		uvs.Add (new Vector2(halfSize.x,halfSize.y)*0.5f);
		uvs.Add (new Vector2(-halfSize.x,halfSize.y+width)*0.5f);
		uvs.Add (new Vector2(-halfSize.x,halfSize.y)*0.5f);
		tris.Add (verts.Count-4);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-3);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-1);
		tris.Add (verts.Count-3);


		// The centre quad fills the inner rectangle.
		verts.Add (new Vector3(halfSize.x,0,halfSize.y));
		verts.Add (new Vector3(halfSize.x,0,-halfSize.y));
		verts.Add (new Vector3(-halfSize.x,0,halfSize.y));
		verts.Add (new Vector3(-halfSize.x,0,-halfSize.y));
		uvs.Add (new Vector2(halfSize.x,halfSize.y)*0.5f);
		uvs.Add (new Vector2(halfSize.x,-halfSize.y)*0.5f);
		uvs.Add (new Vector2(-halfSize.x,halfSize.y)*0.5f);
		uvs.Add (new Vector2(-halfSize.x,-halfSize.y)*0.5f);
		tris.Add (verts.Count-4);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-3);
		tris.Add (verts.Count-2);
		tris.Add (verts.Count-1);
		tris.Add (verts.Count-3);

		// Step of a quarter turn divided by rounding. index is the last existing vertex, so this
		// band starts at index+1.
		float angle = Mathf.PI/2 / rounding;
		int index = verts.Count-1;
		onePoint = Vector2.one;
		// Side wall band: each corner gives rounding+1 arc points at radius width, each emitted as
		// a pair at -Height and at 0. The last point of one corner and the first of the next share
		// an angle, so the strip between them forms the straight sides.
		for (int i = 0; i < 4; i++) {
			if (i >= 2) {
				onePoint.y = -1;
			}
			if (i == 2 || i == 1) {
				onePoint.x = -1;
			} else {
				onePoint.x = 1;
			}
			float startAngle = i * 0.5f * Mathf.PI;
			Vector2 point =Vector2.Scale(halfSize,onePoint);
			
			for (int j = 0; j < rounding+1; j++) {
				float theta = j*angle + startAngle;
				float cos = Mathf.Cos(theta);
				float sin = Mathf.Sin(theta);
				verts.Add (new Vector3(width * cos + point.x,-Height  ,  width * sin +point.y));
				verts.Add (new Vector3(width * cos + point.x ,0  ,  width * sin +point.y));

				// UVs for this band use x and height instead of x and z.
				uvs.Add (new Vector2(verts[verts.Count-1].x,verts[verts.Count-1].y));
				uvs.Add (new Vector2(verts[verts.Count-2].x,verts[verts.Count-2].y));
			}
		}
		int temp = 0;
		// Runs two fewer times than the band's vertex count, and alternates the vertex order to
		// keep the winding consistent. With rounding 3 the band has 32 vertices, so this adds 30
		// triangles.
		for (int i = 0; i < verts.Count-index-3; i++) {
			if (temp == 0) {
				tris.Add (i+1+index); tris.Add (i+3+index); tris.Add (i+2+index);
				temp = 1;
			} else {
				tris.Add (i+3+index); tris.Add (i+1+index); tris.Add (i+2+index);temp =0;
			}
		}
		// Two triangles join the last pair back to the first, closing the loop.
		tris.Add (2+index);tris.Add (verts.Count-1);tris.Add (1+index);tris.Add (verts.Count-1);tris.Add (verts.Count-2);tris.Add (1+index);

		// The ledge reaches 0.05 beyond the side wall.
		float dis = width + 0.05f;
		angle = Mathf.PI/2 / rounding;
		// Second band: a flat ledge at -Height between radius width and radius dis.
		index = verts.Count-1;
		onePoint = Vector2.one;
		for (int i = 0; i < 4; i++) {
			if (i >= 2) {
				onePoint.y = -1;
			}
			if (i == 2 || i == 1) {
				onePoint.x = -1;
			} else {
				onePoint.x = 1;
			}
			float startAngle = i * 0.5f * Mathf.PI;
			Vector2 point =Vector2.Scale(halfSize,onePoint);
			
			for (int j = 0; j < rounding+1; j++) {
				float theta = j*angle + startAngle;
				float cos = Mathf.Cos(theta);
				float sin = Mathf.Sin(theta);
				verts.Add (new Vector3(dis * cos + point.x,-Height  ,  dis * sin +point.y));
				verts.Add (new Vector3(width * cos + point.x ,-Height  ,  width * sin +point.y));
				
				
				uvs.Add (new Vector2(verts[verts.Count-1].x,verts[verts.Count-1].z));
				uvs.Add (new Vector2(verts[verts.Count-2].x,verts[verts.Count-2].z));
			}
		}
		temp = 0;
		for (int i = 0; i < verts.Count-index-3; i++) {
			if (temp == 0) {
				tris.Add (i+1+index); tris.Add (i+3+index); tris.Add (i+2+index);
				temp = 1;
			} else {
				tris.Add (i+3+index); tris.Add (i+1+index); tris.Add (i+2+index);temp =0;
			}
		}
		tris.Add (2+index);tris.Add (verts.Count-1);tris.Add (1+index);tris.Add (verts.Count-1);tris.Add (verts.Count-2);tris.Add (1+index);


		// Third band: the outer rim at radius dis, running from 2*Height down to -Height.
		angle = Mathf.PI/2 / rounding;
		index = verts.Count-1;
		onePoint = Vector2.one;
		for (int i = 0; i < 4; i++) {
			if (i >= 2) {
				onePoint.y = -1;
			}
			if (i == 2 || i == 1) {
				onePoint.x = -1;
			} else {
				onePoint.x = 1;
			}
			float startAngle = i * 0.5f * Mathf.PI;
			Vector2 point =Vector2.Scale(halfSize,onePoint);
			
			for (int j = 0; j < rounding+1; j++) {
				float theta = j*angle + startAngle;
				float cos = Mathf.Cos(theta);
				float sin = Mathf.Sin(theta);
				verts.Add (new Vector3(dis * cos + point.x,Height*2  ,  dis * sin +point.y));
				verts.Add (new Vector3(dis * cos + point.x ,-Height  ,  dis * sin +point.y));
				
				uvs.Add (new Vector2(verts[verts.Count-1].x,verts[verts.Count-1].y));
				uvs.Add (new Vector2(verts[verts.Count-2].x,verts[verts.Count-2].y));
			}
		}
		temp = 0;
		for (int i = 0; i < verts.Count-index-3; i++) {
			if (temp == 0) {
				tris.Add (i+1+index); tris.Add (i+3+index); tris.Add (i+2+index);
				temp = 1;
			} else {
				tris.Add (i+3+index); tris.Add (i+1+index); tris.Add (i+2+index);temp =0;
			}
		}
		tris.Add (2+index);tris.Add (verts.Count-1);tris.Add (1+index);tris.Add (verts.Count-1);tris.Add (verts.Count-2);tris.Add (1+index);

		// Every normal is set to +Z.
		Vector3[] normals = new Vector3[verts.Count];
		Vector3 forward = new Vector3 (0f, 0f, 1f);
		for (int i = 0; i < verts.Count; i++) {
			normals[i]= forward;
			
		}
		
		mesh = new Mesh ();
		mesh.vertices = verts.ToArray ();
		mesh.uv = uvs.ToArray ();
		mesh.SetIndices (tris.ToArray (), MeshTopology.Triangles,0);

		mesh.normals = normals;
		return mesh;
	}
	/// <summary>
	/// Holds one piece's vertex, UV and index lists, with the indices already shifted by the
	/// offset.
	/// </summary>
	struct MeshData
	{
		public List<Vector3> vert;
		public List<Vector2> uv;
		public List<int> tri;
	}
}
