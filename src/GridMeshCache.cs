/*
 * Builds and caches meshes in which each cell of a width × height grid becomes one triangle,
 * spread over as many meshes as needed so that none holds more than 21666 cells. The cache lives
 * in static fields, and GetMeshes reuses it until the size changes or a mesh has been destroyed.
 * At that point Cleanup destroys the old meshes before BuildMesh creates new ones.
 */
using UnityEngine;

internal sealed class GridMeshCache
{
    private static Mesh[]
        meshes;

    private static int
        meshCount;

    private static int
        meshWidth;

    private static int
        meshHeight;

    private static bool IsValid()
    {
        if (meshes == null)
            return false;

        // we need to return false if any meshes were destroyed
        for (int i = 0; i < meshes.Length; i++)
        {
            // Unity's overloaded null comparison is also true for a destroyed Mesh, which is how
            // lost meshes are caught.
            if (null == meshes[i])
            {
                return false;
            }
        }
        return true;
    }

    private static void Cleanup()
    {
        if (meshes == null)
            return;

        for (int i = 0; i < meshes.Length; i++)
        {
            if (null != meshes[i])
            {
                Mesh.DestroyImmediate(meshes[i]);
                meshes[i] = null;
            }
        }
        meshes = null;
    }

    private static Mesh[] GetMeshes(int width, int height)
    {
        // The meshes are rebuilt only when the grid size changes or a mesh was lost.
        if (IsValid() && meshCount == width * height && meshWidth == width && meshHeight == height)
        {
            return meshes;
        }

        int MAX_MESH = 21666;
        meshCount = width * height;
        meshWidth = width;
        meshHeight = height;
        // Example: 200 × 200 gives meshCount 40000 and numMesh ceil(40000 / 21666) = 2, with 21666
        // cells in the first mesh and 18334 in the second; a full mesh has 64998 vertices.
        int numMesh = Mathf.CeilToInt((float)meshCount / MAX_MESH);
        Cleanup();
        meshes = new Mesh[numMesh];
        for (int i = 0, index = 0; index < meshCount; i++, index += MAX_MESH)
        {
            int numMeshVertex =
                Mathf.FloorToInt(Mathf.Clamp(meshCount - index, 0, MAX_MESH));
            meshes[i] = BuildMesh(numMeshVertex, index, width, height);
        }
        return meshes;
    }

    private static Mesh BuildMesh(int numMeshVertex, int indexOffset, int width, int height)
    {
        Mesh
            mesh = new Mesh();
        // DontSave keeps the mesh out of scene saving and automatic unloading, so Cleanup has to
        // destroy it explicitly.
        mesh.hideFlags = HideFlags.DontSave;

        Vector3[]
            vertices = new Vector3[numMeshVertex * 3];

        Vector2[]
            uv = new Vector2[numMeshVertex * 3];

        Vector2[]
            uv2 = new Vector2[numMeshVertex * 3];

        int[]
            triangles = new int[numMeshVertex * 3];

        for (int n = 0; n < numMeshVertex; ++n)
        {
            int vertexIndex = n * 3;
            // Cell k = indexOffset + n lies at column k % width and row k / width. For example,
            // width and height 200 with k 201 give x = y = 0.005, and mapping 0..1 to -1..1 puts
            // it at (-0.99, -0.99, 1).
            float x = Mathf.Floor((float)(indexOffset + n) % width) / width;
            float y = Mathf.Floor((float)(indexOffset + n) / width) / height;
            Vector3
                position = new Vector3(x * 2 - 1, y * 2 - 1, 1);

            // All three vertices share one position, so the triangle has no area as built; only
            // their corner uv values tell them apart, while uv2 carries the cell's grid
            // coordinate.
            vertices[vertexIndex + 0] = position;
            vertices[vertexIndex + 1] = position;
            vertices[vertexIndex + 2] = position;

            uv[vertexIndex + 0] = new Vector2(0, 0);
            uv[vertexIndex + 1] = new Vector2(1, 0);
            uv[vertexIndex + 2] = new Vector2(0, 1);

            uv2[vertexIndex + 0] = new Vector2(x, y);
            uv2[vertexIndex + 1] = new Vector2(x, y);
            uv2[vertexIndex + 2] = new Vector2(x, y);

            triangles[vertexIndex + 0] = vertexIndex + 0;
            triangles[vertexIndex + 1] = vertexIndex + 1;
            triangles[vertexIndex + 2] = vertexIndex + 2;
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.uv2 = uv2;
        return mesh;
    }
}
