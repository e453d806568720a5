/*
 * Combines renderers under this component's object into a few merged meshes. Renderers are
 * gathered, moved under this object, and grouped by material name with any " (Instance)" suffix
 * stripped. Each group goes to a MergeObjects overload that joins the meshes, splits the group
 * into more meshes when it would pass 60000 vertices, creates one merged object per chunk and
 * destroys the sources. Skinned chunks keep their bones so animation goes on, and each skinned
 * merge stores its covered objects in mergedObjects at the same position as its renderer in
 * MergedMeshRenderers, which RemoveMesh and SetVisible rely on. Awake and OptimizeChildren run the
 * skinned pass first, then the static pass on a copy of the same list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

public partial class MeshMerger : MonoBehaviour
{
	/// <summary>
	/// When set, Awake merges everything below this object as soon as the component wakes.
	/// </summary>
	public bool bAutoStart;
	/// <summary>
	/// RemoveMesh and SetVisible treat entry k as the merged renderer that belongs to
	/// mergedObjects[k].
	/// </summary>
	public List<SkinnedMeshRenderer> MergedMeshRenderers = new List<SkinnedMeshRenderer>();
	/// <summary>
	/// One list per skinned merge, holding the objects that merge covers: buildings, soldiers, or
	/// the source renderer objects themselves.
	/// </summary>
	private List<List<GameObject>> mergedObjects = new List<List<GameObject>>(64);
	
	void Awake()
	{
		if (!bAutoStart)
			return;

		List<GameObject> allObjects = AllRenderers(this.transform);
		// The static pass gets its own copy; objects the skinned pass destroys then compare equal
		// to null in it and are skipped by OptimizeStaticObjects.
		List<GameObject> allObjectsClone = new List<GameObject>(allObjects);
		OptimizeAnimatedObjects(allObjects);		
		OptimizeStaticObjects(allObjectsClone);

		// Releases assets left without references once the source objects are gone, then forces a
		// managed collection.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	/// <summary>
	/// Objects under root (root included) that carry a mesh or skinned mesh renderer.
	/// </summary>
	public List<GameObject> AllRenderers(Transform root)
	{
		List<GameObject> result = new List<GameObject>();
		if (root == null)
			return result;

		// GetComponentsInChildren includes root itself and, by default, skips inactive objects.
		foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>())
		{
			if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer))
				continue;
			// An object with several renderers is listed once.
			if (!result.Contains(renderer.gameObject))
				result.Add(renderer.gameObject);
		}
		return result;
	}

	/// <summary>
	/// Merges the meshes under this object. With skinnedOnly, only the skinned meshes are merged
	/// and static meshes (such as weapons held on a bone) stay where they are.
	/// </summary>
	public void OptimizeChildren(bool skinnedOnly)
	{
		List<GameObject> allObjects = AllRenderers(this.transform);
		if (skinnedOnly)
		{
			// Objects with only a MeshRenderer are dropped, so they are neither moved here nor
			// merged.
			allObjects.RemoveAll(o => o.GetComponent<SkinnedMeshRenderer>() == null);
			OptimizeAnimatedObjects(allObjects);
			return;
		}
		List<GameObject> allObjectsClone = new List<GameObject>(allObjects);
		OptimizeAnimatedObjects(allObjects);
		OptimizeStaticObjects(allObjectsClone);
	}

	public void RemoveMesh(GameObject child)
	{
		List<GameObject> objects = null;
		int i = 0;
		// i counts the lists passed, so it ends as the position of the first list holding child,
		// which also indexes its merged renderer.
		foreach (var mergedList in mergedObjects)
		{
			if (mergedList.Contains(child))
			{
				objects = mergedList;
				break;
			}
			++i;
		}

		if (objects == null)
			return;

		objects.Remove(child);
		// When a group has lost all its objects its merged renderer is switched off; the range
		// checks skip this if MergedMeshRenderers is shorter than mergedObjects.
		if (objects.Count <= 0 && i >= 0 && i < MergedMeshRenderers.Count)
		{
			var mergedMeshRenderer = MergedMeshRenderers[i];
			if (mergedMeshRenderer)
				mergedMeshRenderer.enabled = false;
		}
		
		// Calling again removes child from any further list or further copy in the same list; the
		// recursion ends when no list holds it and the early return is taken.
		RemoveMesh(child);
	}

	public void SetVisible(GameObject target, bool visible)
	{
		List<GameObject> meshList = null;
		int forEachId = 0;
		// forEachId advances for every list, matching or not, so it always equals the list's
		// position and indexes the paired merged renderer.
		foreach (var mergedList in mergedObjects)
		{
			meshList = mergedList;
			if (!meshList.Contains(target))
			{
				++forEachId;
				continue;
			}

			// Only a group whose single object is target is shown or hidden; a merged renderer
			// shared with other objects is left as it is.
			if (meshList.Count == 1 && forEachId >= 0 && forEachId < MergedMeshRenderers.Count)
			{
				SkinnedMeshRenderer mergedMeshRenderer = MergedMeshRenderers[forEachId];
				if (mergedMeshRenderer)
					mergedMeshRenderer.enabled = visible;
			}
			++forEachId;
		}
	}
	
	private void OptimizeAnimatedObjects_Internal(List<GameObject> targetObjects, int fromVal, int toVal)
	{
		if (targetObjects == null)
			return;
		
		// A toVal of -1 or past the end becomes the count; with 10 objects and toVal 15, toVal
		// becomes 10.
		if (toVal == -1 || targetObjects.Count < toVal)
			toVal = targetObjects.Count;
		
		// Always merges along the building path (onlyPlayerOwned). A null list has already
		// returned, so the scene-wide search in OptimizeAnimatedObjects is not reached from here.
		OptimizeAnimatedObjects(targetObjects, fromVal, toVal, false, true);
	}
	
	public bool OptimizeAnimatedBuildings(List<GameObject> targetObjects = null, int fromVal = 0, int toVal = -1)
	{
		OptimizeAnimatedObjects_Internal(targetObjects, fromVal, toVal);
		// Returns true whatever the merge did.
		return true;
	}

	public bool OptimizeStaticObjects(List<GameObject> targetObjects = null)
	{
		int forEachId;
		int amount = targetObjects.Count;
		for (forEachId = 0; forEachId < amount; forEachId++)
		{
			GameObject rendererObject = targetObjects[forEachId];
			if (rendererObject == null)
				continue;
			
			// Moving the targets under this object brings them into the GetComponentsInChildren
			// search below.
			rendererObject.transform.parent = this.transform;
		}
		
		// Every active MeshRenderer under this object is gathered, including any that were not in
		// targetObjects.
		MeshRenderer[] renderers = this.transform.GetComponentsInChildren<MeshRenderer>();
		
		List<string> matNames = new List<string>();
		foreach(MeshRenderer meshRendererTemp in renderers)
		{
			// Unity names a renderer's own material copy with a trailing " (Instance)", so
			// stripping it puts a copy in the same group as its source.
			var matName = meshRendererTemp.sharedMaterial.name.Replace(" (Instance)", string.Empty);
			
			// Make sure we only add this once
			if(!matNames.Contains(matName))
				matNames.Add(matName);
		}
		
		List<MeshRenderer> renderersToMerge = new List<MeshRenderer>();
		{
			foreach (string mat in matNames)
			{
				foreach(MeshRenderer meshRendererTemp in renderers)
				{
					// Renderers destroyed while an earlier group was merged compare equal to null,
					// and reading their sharedMaterial would throw, so they are skipped.
					if (!meshRendererTemp)
						continue;
					string tempMatName = meshRendererTemp.sharedMaterial.name.Replace(" (Instance)", string.Empty);

					if (tempMatName == mat)
						renderersToMerge.Add(meshRendererTemp);
				}
				
				// Each name is merged on its own, so every merged mesh uses a single material; the
				// list is cleared before the next name.
				MergeObjects(renderersToMerge, 0);
				renderersToMerge.Clear();
			}

			return true;
		}
	}
	
	public bool OptimizeAnimatedObjects (List<GameObject> targetObjects = null, int fromVal = 0, int toVal = -1, bool forceUseLOD0 = false, bool onlyPlayerOwned = false)
	{
		// Without a list every SkinnedMeshRenderer in the loaded scenes is used and nothing is
		// moved.
		SkinnedMeshRenderer[] renderers = targetObjects == null ? FindObjectsOfType(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer[] : null;
		
		if (targetObjects != null)
		{
			if (toVal == -1)
				toVal = targetObjects.Count;
			
			// Only entries from fromVal up to but not including toVal are moved: fromVal 2 and
			// toVal 5 move entries 2, 3 and 4.
			for (int forEachId = fromVal; forEachId < toVal; forEachId++)
			{
				GameObject rendererObject = targetObjects[forEachId];
				if (rendererObject == null)
					continue;

				rendererObject.transform.parent = this.transform;
			}
			
			// The search then covers every skinned renderer under this object, not only the moved
			// range.
			renderers = this.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
		}
		
		if (renderers.Length == 0)
			return false;

		List<string> matNames = new List<string>();
		foreach (SkinnedMeshRenderer rendererTemp in renderers)
		{
			// Will happen because the building isn't given mats until after it's visible in game
		    if (!rendererTemp.sharedMaterial)
		        continue;
			
			// DebugBreak pauses the editor under an attached debugger whenever a material name
			// contains "Instance".
			if (rendererTemp.sharedMaterial.name.Contains("Instance"))
				UnityEngine.Debug.DebugBreak();

			var matName = rendererTemp.sharedMaterial.name.Replace(" (Instance)", string.Empty);
			
			// Make sure we only add this once
			if (!matNames.Contains(matName))
				matNames.Add(matName);
		}		
		
		List<SkinnedMeshRenderer> renderersToMerge = new List<SkinnedMeshRenderer>();
		{
			foreach (string mat in matNames)
			{
				foreach (SkinnedMeshRenderer rendererTemp in renderers)
				{
					if (!rendererTemp)
						continue;
					if (!rendererTemp.sharedMaterial)
						continue;
					// Only sharedMaterial, the first slot, is merged, so renderers with more slots
					// are reported.
					if (rendererTemp.sharedMaterials != null && rendererTemp.sharedMaterials.Length > 1) Debug.LogError(rendererTemp.name + " contains multiple materials");

					string tempMatName = rendererTemp.sharedMaterial.name.Replace(" (Instance)", string.Empty);
					// Two different names that both mention Atlas_Texture are logged as a
					// mismatch, while still going to separate groups.
					if (tempMatName == mat)
						renderersToMerge.Add(rendererTemp);
					else if (tempMatName.Contains("Atlas_Texture") && mat.Contains("Atlas_Texture"))
						Debug.LogError(mat + " != " + tempMatName);
				}
				
				// The callee removes invalid renderers from renderersToMerge itself, which is why
				// the list is cleared afterwards rather than reused.
				MergeObjects(renderersToMerge, forceUseLOD0, onlyPlayerOwned, 0);

				if (mat == "Construction Visualizer Plane Material (Instance)")
				{
					SkinnedMeshRenderer renderer = MergedMeshRenderers[MergedMeshRenderers.Count-1];
					
					if (renderer && renderer.sharedMaterial != Building.SharedConstructionVisualizerMat)
					{
						UnityEngine.Object.DestroyImmediate(renderer.sharedMaterial);
						renderer.sharedMaterial = Building.SharedConstructionVisualizerMat;
					}
				}

				renderersToMerge.Clear();
			}

			return true;
		}
	}

	private void MergeObjects(SkinnedMeshRenderer[] renderers, bool forceUseLOD0, bool onlyPlayerOwned)
	{
		List<GameObject> objectList = new List<GameObject>();

		// Owners are looked up on the renderer's parent first, then on the grandparent.
		if (onlyPlayerOwned)
		{
			Building building = null;
		    foreach (var boisrenderer in renderers)
			{
				building = boisrenderer.transform.parent.GetComponent<Building>();
				if (building) 
					objectList.Add(building.gameObject);
				else
				{
					building = boisrenderer.transform.parent.parent.GetComponent<Building>();
					if (building) 
						objectList.Add(building.gameObject);
				}
			}
		}
		else if (forceUseLOD0)
		{
			BaseSoldierAI solider = null;
		    foreach (var boisrenderer in renderers)
		    {
			    solider = boisrenderer.transform.parent.GetComponent<BaseSoldierAI>();
			    boisrenderer.gameObject.layer = LayerMask.NameToLayer("Units");
			    if (solider)
				    objectList.Add(solider.gameObject);
			    else
			    {
				    solider = boisrenderer.transform.parent.parent.GetComponent<BaseSoldierAI>();
				    if (solider)
				        objectList.Add(solider.gameObject);
			    }
		    }
		}
		else
		{
		    foreach (var boisrenderer in renderers)
			{
				objectList.Add(boisrenderer.gameObject);
			}
		}
		mergedObjects.Add(objectList);

		Shader unlit = Shader.Find("Hidden/Mobile_Multiply-Lightmap-Decode-uv2");
		Shader worldSpaceLit = Shader.Find("RaidsOfGlory/DirtBase");

		for (int forEachId = 0; forEachId < renderers.Length; forEachId++)
		{
			// Children of each renderer object are moved to a RootScript found under the
			// renderer's parent, or else to that parent.
			RootScript rootTemp = renderers[forEachId].transform.parent.GetComponentInChildren<RootScript>();

			foreach (Transform trans in renderers[forEachId].gameObject.transform)
			{
				if (rootTemp != null)
					trans.transform.parent = rootTemp.transform;
				else
					trans.transform.parent = renderers[forEachId].gameObject.transform.parent;
			}

			// Materials using the first custom shader are switched to the hidden lightmap shader,
			// and the transparent one to the second shader looked up above.
			if (renderers[forEachId].sharedMaterial.shader.name == "Custom/Mobile_Multiply-Lightmap-Decode-uv2")
			{
				renderers[forEachId].sharedMaterial.shader = unlit;
			}
			else if (renderers[forEachId].sharedMaterial.shader.name == "Custom/Transparent-Multiply")
			{
				renderers[forEachId].sharedMaterial.shader = worldSpaceLit;
			}
		}
		
		// Parent under a single game object
		for (int forEachId = 0; forEachId < objectList.Count; forEachId++)
			objectList[forEachId].transform.parent = this.transform;

		if (MergedMeshRenderers == null)
			MergedMeshRenderers = new List<SkinnedMeshRenderer>();
		
		// This overload builds no mesh; it records the source renderers themselves.
		MergedMeshRenderers.AddRange(renderers);
	}
	
	private void MergeObjects (List<MeshRenderer> renderers, int id)
	{
		List<MeshFilter> meshFilters = new List<MeshFilter>(renderers.Count);
		// Walks backwards so RemoveAt does not shift entries still to be visited, and inserts at
		// the front so meshFilters[k] stays matched to renderers[k].
		for (int forEachId = renderers.Count - 1; forEachId >= 0; forEachId--)
		{
			MeshRenderer renderer = renderers[forEachId];
			MeshFilter filterTemp = renderer.GetComponent<MeshFilter>();
			
			if (filterTemp == null)
			{
				renderers.RemoveAt(forEachId); 
				continue;
			}
			if (filterTemp.sharedMesh == null)
			{
				Debug.LogError("MeshMerger was sent a mesh with NULL, this will cause a crash on the iPad devices. " + renderer.transform.name, filterTemp);
				renderers.RemoveAt(forEachId);
				continue;
			}
			// Meshes not marked readable cannot have their vertex data read from script, so they
			// are dropped without a log.
			if (!filterTemp.sharedMesh.isReadable)
			{
				renderers.RemoveAt(forEachId);
				continue;
			}

			meshFilters.Insert(0, filterTemp);
		}
		if (renderers.Count == 0)
			return;

		// Meshes we merge into
		List<Vector3> vertices = new List<Vector3>();
		List<Color32> colors = new List<Color32>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Vector2> uv2s = new List<Vector2>();
		int offset = 0;
		int colorsLength = 0;
		int normalsLength = 0;
		int uvsLength = 0;
		int trisLength = 0;
		int offset2Bonus = 0;
		int offset2 = 0;
		int mergedCount = 0;
		bool useLightProbes = false;
		// The name carries the first material and id, which grows by one for each split chunk.
		string newObjName = "Merged " + renderers[0].sharedMaterial.name + "_" + id;
		int rendererCounter = 0;
		for (var forEachId = 0; forEachId < renderers.Count; forEachId++)
		{
			MeshRenderer renderer = renderers[forEachId];
			MeshFilter filterTemp = meshFilters[forEachId];
			
			if (renderer == null || filterTemp == null)
				continue;
			
			// 60000 keeps a merged mesh below the 65535 vertices a default 16-bit index buffer can
			// address. Meshes of 25000, 30000 and 10000 vertices reach 55000 after two; the third
			// would make 65000, so rendererCounter ends at 2.
			if (offset + filterTemp.sharedMesh.vertices.Length > 60000)
				break;

			var newColors32 = filterTemp.sharedMesh.colors32;
			var normalsTemp = filterTemp.sharedMesh.normals;
			var trianglesTemp = filterTemp.sharedMesh.triangles;
			var uvsTemp = filterTemp.sharedMesh.uv;

			offset += filterTemp.sharedMesh.vertexCount;
			colorsLength += newColors32.Length;
			normalsLength += normalsTemp.Length;
			trisLength += trianglesTemp.Length;
			uvsLength += uvsTemp.Length;

			rendererCounter++;
		}

		// Zero means the first mesh alone is over the limit; it is dropped, left unmerged where it
		// is, and the rest are retried.
		if (rendererCounter == 0)
		{
			renderers.RemoveAt(0);
			MergeObjects(renderers, id);
			return;
		}

		// The overflow goes to a recursive call with the next id, which merges and destroys those
		// objects first; this call then keeps only the first rendererCounter renderers.
		if (rendererCounter < renderers.Count)
		{
			var rendererCopy = new List<MeshRenderer>(renderers);
			rendererCopy.RemoveRange(0, rendererCounter);
			MergeObjects(rendererCopy, ++id);
			
			rendererCopy = new List<MeshRenderer>(renderers);
			rendererCopy.RemoveRange(rendererCounter, renderers.Count - rendererCounter);	

			renderers = rendererCopy;
		}

		bool hasColors = false;
		bool hasNormals = false;
		bool hasUvs = false;
		bool hasUv2s = false;

		for (int forEachId = 0; forEachId < meshFilters.Count; forEachId++)
		{
			MeshFilter filterTemp = meshFilters[forEachId];
			// Filters whose objects the recursive call destroyed compare equal to null and are
			// skipped.
			if (filterTemp == null)
				continue;

			var newColors32 = filterTemp.sharedMesh.colors32;
			var normalsTemp = filterTemp.sharedMesh.normals;
			var uvsTemp = filterTemp.sharedMesh.uv;
			var uv2sTemp = filterTemp.sharedMesh.uv2;
			
			if (newColors32 != null && newColors32.Length > 0) 
				hasColors = true;
			if (normalsTemp != null && normalsTemp.Length > 0) 
				hasNormals = true;
			if (uvsTemp != null && uvsTemp.Length > 0) 
				hasUvs = true;
			if (uv2sTemp != null && uv2sTemp.Length > 0) 
				hasUv2s = true;
		}

		// trisLength counts only the meshes that fit, so the copy below fills indices exactly.
		int[] indices = new int[trisLength];
		// Created before the loop so a building can be handed the mesh that will hold its colors.
		Mesh mesh = new Mesh();
		int startIndexOfColor = -1;
		int endIndexOfColor = -1;
		for(int forEachId = 0; forEachId < renderers.Count; forEachId++)
		{
			MeshRenderer renderer = renderers[forEachId];
			MeshFilter filterTemp = meshFilters[forEachId];
			
			if (renderer == null || filterTemp == null)
				continue;

			var verticesTemp = filterTemp.sharedMesh.vertices;
			var newColors32 = filterTemp.sharedMesh.colors32;
			var normalsTemp = filterTemp.sharedMesh.normals;
			var newIndices = filterTemp.sharedMesh.triangles;
			var uvsTemp = filterTemp.sharedMesh.uv;
			var uv2sTemp = filterTemp.sharedMesh.uv2;

			foreach (int index in newIndices)
				indices[offset2++] = index + offset2Bonus;

			var transformTemp = filterTemp.transform;
			for (int forEach2Id = 0, amount = verticesTemp.Length; forEach2Id < amount; forEach2Id++)
				verticesTemp[forEach2Id] = transformTemp.TransformPoint(verticesTemp[forEach2Id]);
			
			vertices.AddRange(verticesTemp);
			offset2Bonus += verticesTemp.Length;

			if (hasColors)
			{
				// Collect start/end point for the color array, later used to change building progress hp (which relies on these indices - mesh modified at run-time)
				if (renderer.sharedMaterial.name.Contains("Texture_Atlas") || renderer.sharedMaterial.name.Contains("Construction Visualizer Plane"))
				{
					Building b = renderer.transform.GetComponentInParent<Building>();
					if (b)
					{
						// The range covers only this mesh's own colors: 40 colors after 120
						// already collected gives start 120 and end 160.
						startIndexOfColor = colors.Count;
						endIndexOfColor = startIndexOfColor + newColors32.Length;
						b.SetVertexColorIndices(mesh, startIndexOfColor, endIndexOfColor);
					}
				}

				colors.AddRange(newColors32);

				// special case: Buildings could have some shadow hacked vertices on it, give vertices the missing colors for this object
				int extraColorsNeeded = verticesTemp.Length - newColors32.Length; // amount of shadow vertices
				// An attribute is written for every mesh once any mesh has it, so padding keeps
				// colors as long as vertices; a mesh of 6 vertices without colors gets 6 white
				// colors with alpha 0.
				if (extraColorsNeeded != 0)
				{
					for (int i = 0; i < extraColorsNeeded; ++i)
						colors.Add(new Color32(255, 255, 255, 0));
				}
			}

			// Normals, UVs and second UVs are padded the same way, with (0,0,1), (-1,-1) and (0,0)
			// as filler.
			if (hasNormals)
			{
				normals.AddRange(normalsTemp);
				int extraSize = verticesTemp.Length - normalsTemp.Length;
				if(extraSize != 0)
				{
					for (int i = 0; i < extraSize; ++i)
					{
						normals.Add(new Vector3(0f, 0f, 1f));
					}
				}
			}
			
			if (hasUvs)
			{
				uvs.AddRange(uvsTemp);
				int extraSize = verticesTemp.Length - uvsTemp.Length;
				if (extraSize != 0)
				{
					for (int i = 0; i < extraSize; ++i)
					{
						uvs.Add(new Vector2(-1, -1));
					}
				}
			}
			
			if (hasUv2s)
			{
				uv2s.AddRange(uv2sTemp);
				int extraSize = verticesTemp.Length - uv2sTemp.Length;
				if (extraSize != 0)
				{
					for (int i = 0; i < extraSize; ++i)
					{
						uv2s.Add(new Vector2(0, 0));
					}
				}
			}
			
			mergedCount++;
			
			// Sources are disabled, and the merged renderer uses light probes if any source did.
			renderer.enabled = false;

			if (renderer.useLightProbes)
				useLightProbes = true;
		}
		
		// Finalize the merged mesh
		var go = new GameObject(newObjName);
		mesh.name = go.name;
		mesh.SetVertices(vertices);

		if (hasColors)
			mesh.SetColors(colors);
		if (hasNormals)
			mesh.SetNormals(normals);
		if (hasUvs)
			mesh.SetUVs(0, uvs);
		if (hasUv2s)
			mesh.SetUVs(1, uv2s);

		mesh.triangles = indices;
		var meshRenderer = go.AddComponent<MeshRenderer>();
		var meshFilterTemp = go.AddComponent<MeshFilter>();

		go.isStatic = true;
		
		meshFilterTemp.sharedMesh = mesh;
		meshRenderer.useLightProbes = useLightProbes;
		meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

		// WE HAVE TO UPDATE THE SHADERS, THEY ARE HARDCODED
		if (renderers[0].sharedMaterial.shader.name == "Custom/Mobile_Multiply-Lightmap-Decode-uv2")
		{
			// The swap changes the shared material, so every renderer using that material sees the
			// new shader.
			renderers[0].sharedMaterial.shader = Shader.Find("Hidden/Mobile_Multiply-Lightmap-Decode-uv2");
		}
		else if (renderers[0].sharedMaterial.shader.name == "Custom/Transparent-Multiply")
		{
			renderers[0].sharedMaterial.shader = Shader.Find("RaidsOfGlory/DirtBase");
		}

		// The whole chunk takes the first renderer's material, which all chunk members share by
		// name.
		meshRenderer.sharedMaterial = renderers[0].sharedMaterial;

		// Parent under a single game object, and disable the rest
		go.transform.parent = this.transform;
		go.layer = renderers[0].gameObject.layer;

		for (int forEachId = 0; forEachId < renderers.Count; ++forEachId)
			Object.DestroyImmediate(renderers[forEachId].gameObject);
	}
	
	private void MergeObjects(List<SkinnedMeshRenderer> renderers, bool forceUseLOD0, bool onlyPlayerOwned, int id)
	{
		// Walks backwards so removals do not skip entries; invalid renderers are removed from the
		// caller's list itself.
		for (int forEachId = renderers.Count - 1; forEachId >= 0; forEachId--)
		{
			SkinnedMeshRenderer renderer = renderers[forEachId];

			if (renderer.sharedMesh == null)
			{
				Debug.LogError("MeshMerger was sent a mesh with NULL, this will cause a crash on the iPad devices. " + renderer.transform.parent.name, renderer);
				renderers.RemoveAt(forEachId);
				continue;
			}
			
			if (!renderer.sharedMesh.isReadable)
			{
				Debug.LogError("MeshMerger can't merge meshes not marked as readable " + renderer.transform.parent.name, renderer);
				renderers.RemoveAt(forEachId);
				continue;
			}

			// Each vertex needs one bone weight, or the joined weights would no longer line up
			// with the joined vertices.
			if (renderer.sharedMesh.vertexCount != renderer.sharedMesh.boneWeights.Length)
			{
				Debug.LogError("Wrong amount of bone weights in mesh: " + renderer.name + " Should have:" + renderer.sharedMesh.vertexCount + " but has:" + renderer.sharedMesh.boneWeights.Length, renderer);
				renderers.RemoveAt(forEachId);
				continue;
			}
		}
		if (renderers.Count == 0)
			return;

		int totalVertexCount = 0;
		// This pass only sizes the buffers, stopping at the same 60000 limit as the main loop.
		for (int forEachId = 0; forEachId < renderers.Count; forEachId++)
		{
			Mesh meshTemp = renderers[forEachId].sharedMesh;
			if (meshTemp == null)
				continue;

			int vertAddition = meshTemp.vertexCount;
			if (totalVertexCount + vertAddition > 60000)
				break;

			totalVertexCount += vertAddition;
		}

		// Meshes we merge into
		List<int> triangles = new List<int>(totalVertexCount * 3);
		List<Vector3> vertices = new List<Vector3>(totalVertexCount);
		Transform[] bones = new Transform[totalVertexCount];
		Matrix4x4[] bindposes = new Matrix4x4[totalVertexCount];
		// One bone weight slot per kept vertex, which the mesh needs when boneWeights is assigned.
		BoneWeight[] boneWeights = new BoneWeight[totalVertexCount];
		List<Color32> colors = new List<Color32>(totalVertexCount);
		List<Vector3> normals = new List<Vector3>(totalVertexCount);
		List<Vector2> uvs = new List<Vector2>(totalVertexCount);
		List<Vector2> uv2s = new List<Vector2>(totalVertexCount);

		bool hasColors = false;
		bool hasNormals = false;
		bool hasUvs = false;
		bool hasUv2s = false;
		int flagVertexCount = 0;
		for (int forEachId = 0; forEachId < renderers.Count; forEachId++)
		{
			Mesh meshTemp = renderers[forEachId].sharedMesh;
			if (meshTemp == null)
				continue;
			if (flagVertexCount + meshTemp.vertexCount > 60000)
				break;
			flagVertexCount += meshTemp.vertexCount;
			if (meshTemp.colors32.Length > 0) hasColors = true;
			if (meshTemp.normals.Length > 0) hasNormals = true;
			if (meshTemp.uv.Length > 0) hasUvs = true;
			if (meshTemp.uv2.Length > 0) hasUv2s = true;
		}
		int amount = 0;
		int boneCount = 0;
		int vertexCount = 0;
		int colorsLength = 0;
		int normalsLength = 0;
		int trisLength = 0;
		int uvsLength = 0;
		int bonesLength = 0;
		int bindposesLength = 0;
		int boneWeightsLength = 0;
		int boneItr = 0;
		int bindposesItr = 0;
		int vertOffset = 0;
		int boneWeightItr = 0;
		int mergedCount = 0;
		bool useLightProbes = false;
		int startIndexOfColor = -1;
		int endIndexOfColor = -1;
		Mesh mergedMesh = new Mesh();
		string newObjName = null;
		for (int forEachId = 0; forEachId < renderers.Count; forEachId++)
		{
			SkinnedMeshRenderer renderer = renderers[forEachId];
			Mesh mesh = renderer.sharedMesh;
			
			if (mesh == null)
				continue;

			if (newObjName == null) // We should only do this once, so might as well here
				newObjName = "Merged " + renderer.sharedMaterial.name + "_" + id;

			int vertAddition = mesh.vertexCount;
			if (vertexCount + vertAddition > 60000)
				break;
 
            // Keeps the parent's Animation moving the bones even though this renderer is disabled
            // now and destroyed later.
            Animation animationTemp = renderer.transform.parent.GetComponent<Animation>();
            if (animationTemp != null)
				animationTemp.cullingType = AnimationCullingType.AlwaysAnimate;

			Vector3[] tempVertices = mesh.vertices;
			Color32[] newColors32 = mesh.colors32;
			Vector3[] normalsTemp = mesh.normals;
			int[] newIndices = mesh.triangles;
			Vector2[] uvsTemp = mesh.uv;
			Vector2[] uv2sTemp = mesh.uv2;
			Transform[] newBones = renderer.bones;
			Matrix4x4[] newBindposes = mesh.bindposes;
			BoneWeight[] newBoneWeights = mesh.boneWeights;

			vertexCount += vertAddition;
			colorsLength += newColors32.Length;
			normalsLength += normalsTemp.Length;
			trisLength += newIndices.Length;
			uvsLength += uvsTemp.Length;
			bonesLength += newBones.Length;
			boneWeightsLength += newBoneWeights.Length;
			bindposesLength += newBindposes.Length;

			amount++;
			
			if (newColors32 != null && newColors32.Length > 0) hasColors = true;
			if (normalsTemp != null && normalsTemp.Length > 0) hasNormals = true;
			if (uvsTemp != null && uvsTemp.Length > 0) hasUvs = true;
			if (uv2sTemp != null && uv2sTemp.Length > 0) hasUv2s = true;
			
			// Bones
			foreach (Transform bone in newBones)
			{
				bones[boneItr] = bone;
				++boneItr;
			}
			
			for (int forEach2Id = 0; forEach2Id < newBoneWeights.Length; forEach2Id++)
			{
				boneWeights[boneWeightItr] = newBoneWeights[forEach2Id];
				// Only boneIndex0 is shifted past the bones already appended: with 3 bones before,
				// index 1 becomes 4. The merged renderer uses Bone1 quality, so only that first
				// index is read.
				boneWeights[boneWeightItr].boneIndex0 += boneCount;
				boneWeightItr++;
			}
			
			int extraBoneWeightSize = tempVertices.Length - newBoneWeights.Length;
			if(extraBoneWeightSize > 0)
				boneWeightItr += extraBoneWeightSize;
			
			// Bind poses are appended in the same order as bones, so index k in both arrays
			// describes the same bone.
			foreach (Matrix4x4 boneBindposes in newBindposes)
			{
				bindposes[bindposesItr] = boneBindposes;
				bindposesItr++;
			}

			boneCount += newBones.Length;
			
			// Triangels & Verts
			for (int forEach2Id = 0; forEach2Id < newIndices.Length; forEach2Id++)
				triangles.Add(newIndices[forEach2Id] + vertOffset);

			// Vertices stay in mesh space, since a skinned mesh is placed by its bones and bind
			// poses rather than by its object's transform.
			vertices.AddRange(tempVertices);
			vertOffset += tempVertices.Length;
			
			// Colors
			if (hasColors)
			{
				// Only along the building path is the color range of each atlas or
				// construction-plane mesh handed to its Building.
				if (onlyPlayerOwned)
				{
					// Collect start/end point for the color array, later used to change building progress hp (which relies on these indices - mesh modified at run-time)
					if (renderer.sharedMaterial.name.Contains("Texture_Atlas") || renderer.sharedMaterial.name.Contains("Construction Visualizer Plane"))
					{
						Building b = renderer.transform.GetComponentInParent<Building>();
						if (b)
						{
							startIndexOfColor = colors.Count;
							endIndexOfColor = startIndexOfColor + newColors32.Length;
							b.SetVertexColorIndices(mergedMesh, startIndexOfColor, endIndexOfColor);
						}
					}
				}

				colors.AddRange(newColors32);
				
				// special case: Buildings could have some shadow hacked vertices on it, give vertices the missing colors for this object
				int extraColorsNeeded = tempVertices.Length - newColors32.Length; // amount of shadow vertices
				if(extraColorsNeeded != 0)
				{
					for (int i = 0; i < extraColorsNeeded; ++i)
						colors.Add(new Color32(255, 255, 255, 0));
				}
			}
			
			if (hasNormals)
			{
				normals.AddRange(normalsTemp);
				int extraSize = tempVertices.Length - normalsTemp.Length;
				if(extraSize != 0)
				{
					for (int i = 0; i < extraSize; ++i)
						normals.Add(new Vector3(0f, 0f, 1f));
				}
			}
			
			if (hasUvs)
			{
				uvs.AddRange(uvsTemp);
				int extraSize = tempVertices.Length - uvsTemp.Length;
				if(extraSize != 0)
				{
					for (int i = 0; i < extraSize; ++i)
						uvs.Add(new Vector2(-1, -1));
				}
			}
			
			if (hasUv2s)
			{
				uv2s.AddRange(uv2sTemp);
				int extraSize = tempVertices.Length - uv2sTemp.Length;
				if(extraSize != 0)
				{
					for (int i = 0; i < extraSize; ++i)
						uv2s.Add(new Vector2(0, 0));
				}
			}
			
			mergedCount++;

            renderer.enabled = false;

            if (renderer.useLightProbes)
				useLightProbes = true;
		}

		// Zero and short counts are handled as in the static overload: drop an oversized first
		// mesh, or merge the overflow under the next id and keep the rest here.
		if (amount == 0)
		{
			renderers.RemoveAt(0);
			MergeObjects(renderers, forceUseLOD0, onlyPlayerOwned, id);
			return;
		}

		if (amount < renderers.Count)
		{
			var rendererCopy = new List<SkinnedMeshRenderer>(renderers);
			rendererCopy.RemoveRange(0, amount);
			MergeObjects(rendererCopy, forceUseLOD0, onlyPlayerOwned, ++id);
			
			rendererCopy = new List<SkinnedMeshRenderer>(renderers);
			rendererCopy.RemoveRange(amount, renderers.Count - amount);	

			renderers = rendererCopy;
		}

		// Marks the mesh as one that will be updated often, as buildings may edit their color
		// ranges at run time.
		mergedMesh.MarkDynamic();
		
		var go = new GameObject(newObjName == null ? "null" : newObjName);
		mergedMesh.name = go.name;
		mergedMesh.SetVertices(vertices);

		if (hasColors)
			mergedMesh.SetColors(colors);
		if (hasNormals)
			mergedMesh.SetNormals(normals);
		if (hasUvs)
			mergedMesh.SetUVs(0, uvs);
		if (hasUv2s)
			mergedMesh.SetUVs(1, uv2s);

		mergedMesh.SetTriangles(triangles, 0);
		mergedMesh.boneWeights = boneWeights;
		mergedMesh.bindposes = bindposes;

		var renderer2 = go.AddComponent<SkinnedMeshRenderer>();
		// One bone per vertex matches the offset applied only to boneIndex0 above.
		renderer2.quality = SkinQuality.Bone1;
		renderer2.sharedMesh = mergedMesh;
		renderer2.useLightProbes = useLightProbes;
		renderer2.bones = bones;
		// Bounds are recomputed from the bones every frame, as the joined parts can move apart
		// anywhere in the scene.
		renderer2.updateWhenOffscreen = true;
		renderer2.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		
		// WE HAVE TO UPDATE THE SHADERS, THEY ARE HARDCODED
		if (renderers[0].sharedMaterial.shader.name == "Custom/Mobile_Multiply-Lightmap-Decode-uv2")
		{
			renderers[0].sharedMaterial.shader = Shader.Find("Hidden/Mobile_Multiply-Lightmap-Decode-uv2");
		}
		else if (renderers[0].sharedMaterial.shader.name == "Custom/Transparent-Multiply")
		{
			renderers[0].sharedMaterial.shader = Shader.Find("RaidsOfGlory/DirtBase");
		}

		renderer2.sharedMaterial = renderers[0].sharedMaterial;

		// Parent under a single game object, and disable the rest
		go.transform.parent = this.transform;
		go.layer = renderers[0].gameObject.layer;

		List<GameObject> objectList = new List<GameObject>(renderers.Count);

		if (onlyPlayerOwned)
		{
			Building building = null;
		    foreach (var boisrenderer in renderers)
			{
				building = boisrenderer.transform.GetComponentInParent<Building>();
				if (building)
				{
					// Each Building found above a source renderer is told which merger now holds
					// its mesh.
					building.SetMerged(this);
					building.ClearInvalidMeshColorIndices();
					objectList.Add(building.gameObject);
				}
			}
		}
		else if (forceUseLOD0)
		{
			BaseSoldierAI solider = null;
		    foreach (var boisrenderer in renderers)
			{
				solider = boisrenderer.transform.GetComponentInParent<BaseSoldierAI>();
				boisrenderer.gameObject.layer = LayerMask.NameToLayer("Units");
				if (solider)
				{
					solider.SetMerged(this);
					objectList.Add(solider.gameObject);
				}
			}
		}
		else
		{
		    // Otherwise the source renderer objects are recorded; they are destroyed below, after
		    // which these entries compare equal to null.
		    foreach (var boisrenderer in renderers)
			{
				objectList.Add(boisrenderer.gameObject);
			}
		}
		// Added together with renderer2 further down, so every call keeps mergedObjects and
		// MergedMeshRenderers at the same positions, including the recursive calls made earlier.
		mergedObjects.Add(objectList);

		for (int forEachId = 0; forEachId < renderers.Count; forEachId++)
		{
			if (!renderers[forEachId])
				continue;

			RootScript rootTemp = renderers[forEachId].transform.parent.GetComponentInChildren<RootScript>();

			Transform sourceTransform = renderers[forEachId].gameObject.transform;
			// Children are copied first, because moving one to a new parent removes it from
			// sourceTransform and shifts the rest.
			Transform[] children = new Transform[sourceTransform.childCount];
			for (int childId = 0; childId < children.Length; childId++)
				children[childId] = sourceTransform.GetChild(childId);
			foreach (Transform trans in children)
			{
				if (rootTemp != null)
					trans.transform.parent = rootTemp.transform;
				else
					trans.transform.parent = renderers[forEachId].gameObject.transform.parent;
			}

			// Children have already been moved out, so only the source renderer's own object is
			// destroyed.
			Object.DestroyImmediate(renderers[forEachId].gameObject);
		}
		
		if (MergedMeshRenderers == null)
			MergedMeshRenderers = new List<SkinnedMeshRenderer>();

		MergedMeshRenderers.Add(renderer2);
	}
}
