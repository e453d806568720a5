/*
 * Casts a ray from the collider's centre along a light direction to find where a shadow would
 * fall, and on request builds a flat quad there as a debug plane. Awake and Start add a
 * BoxCollider if none exists and derive size from an existing one. Update refreshes the light
 * direction every frame; when bCreateDebugPlane is ticked it spawns one plane and clears the flag.
 * Because it runs in edit mode, ticking the flag in the inspector creates the plane without
 * entering play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NextGenBlobShadow : MonoBehaviour
{
	public GameObject lightSource;

	public bool bCreateDebugPlane;

	/// <summary>
	/// Points straight down unless a light source is set.
	/// </summary>
	private Vector3 lightDirection = Vector3.down;

	public float size = 3f;

	public Vector2 UVScale = Vector2.zero;

	public Vector2 UVOffset = Vector2.zero;

	private void Start()
	{
		if (this.lightSource != null)
		{
			this.lightDirection = this.lightSource.transform.forward;
		}
		BoxCollider component = base.GetComponent<BoxCollider>();
		if (component == null)
		{
			base.gameObject.AddComponent<BoxCollider>();
		}
		if (component != null)
		{
			// Example: collider size.y 1 and scale.y 1.5 gives size 3. The value is recomputed
			// only when a collider already existed; a freshly added one leaves size unchanged.
			this.size = component.size.y * base.transform.localScale.y * 2f;
		}
	}

	private void Awake()
	{
		BoxCollider component = base.GetComponent<BoxCollider>();
		if (component == null)
		{
			base.gameObject.AddComponent<BoxCollider>();
		}
		if (component != null)
		{
			this.size = component.size.y * base.transform.localScale.y * 2f;
		}
	}

	private void Update()
	{
		// Stays 0 when the ray hits nothing, which places the plane at the collider centre.
		float hitDistance = 0f;
		if (this.lightSource != null)
		{
			this.lightDirection = this.lightSource.transform.forward;
		}
		Ray ray = new Ray(base.GetComponent<Collider>().bounds.center, this.lightDirection);
		RaycastHit hit = default(RaycastHit);
		if (Physics.Raycast(ray, out hit))
		{
			hitDistance = hit.distance;
		}
		if (this.bCreateDebugPlane)
		{
			this.bCreateDebugPlane = false;
			GameObject gameObject = new GameObject("Shadow Plane");
			gameObject.AddComponent<MeshRenderer>();
			MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.mesh = this.CreatePlaneMesh();
			gameObject.transform.position = base.GetComponent<Collider>().bounds.center + ray.direction * hitDistance;
			// Each axis of the new object's scale becomes the collider bounds plus size.
			gameObject.transform.localScale = Vector3.Scale(gameObject.transform.localScale, base.gameObject.GetComponent<Collider>().bounds.size + new Vector3(this.size, this.size, this.size));
			gameObject.transform.forward = hit.normal;
			// After forward is aligned to the hit normal, rotating 90 degrees about the local
			// right axis turns the plane's up, the mesh's face normal, onto the normal. The 0.03
			// lift along up keeps the plane off the surface so the two do not z-fight.
			gameObject.transform.Rotate(Vector3.right, 90f);
			gameObject.transform.position = gameObject.transform.position + gameObject.transform.up * 0.03f;
			gameObject.transform.parent = base.transform;
		}
	}

	private Mesh CreatePlaneMesh()
	{
		Mesh mesh = new Mesh();
		mesh.name = "Shadow Plane";
		int vertexCount = 4;
		Vector3[] vertices = new Vector3[vertexCount];
		Vector2[] uvs = new Vector2[vertexCount];
		int[] triangles = new int[6];
		int index = 0;
		// Fills a 2x2 grid of corners at plus or minus 0.5 in X and Z, using index i*2+j. The UVs
		// span 0 to 0.5.
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				vertices[index] = new Vector3((float)j - 0.5f, 0f, (float)i - 0.5f);
				uvs[index++] = new Vector2((float)j * 0.5f, (float)i * 0.5f);
			}
		}
		int triangleIndex = 0;
		int row = 0;
		int column = 0;
		// Builds triangles (0,2,1) and (2,3,1). They are clockwise seen from above, so the quad
		// faces +Y.
		triangles[triangleIndex] = row * 2 + column;
		triangles[triangleIndex + 1] = (row + 1) * 2 + column;
		triangles[triangleIndex + 2] = row * 2 + column + 1;
		triangles[triangleIndex + 3] = (row + 1) * 2 + column;
		triangles[triangleIndex + 4] = (row + 1) * 2 + column + 1;
		triangles[triangleIndex + 5] = row * 2 + column + 1;
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.uv2 = uvs;
		mesh.uv2 = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		return mesh;
	}
}
