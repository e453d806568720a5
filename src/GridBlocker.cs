using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The core class for open world block. This class regulates what area is locked and creates a mesh and collider on the object that are clickable, so a user can tap/click on it to unlock (or lock again) a portion of the world.
/// Dependancy lists regulate which blockers have to be unlocked before this one can be unlocked.
/// </summary>
public class GridBlocker : TouchableObject
{
	public static List<GridBlocker> allInstances = new List<GridBlocker>(); 
	
	static Material matBlueHighlight = null;
	static Material matRedHighlight = null;
	static Material matLowTransparency = null;
	
	public static bool HighlightRunning = false;
	static float highPulseAlpha = 0;
	static float highFadeSpeed = 1;
	static float highPulseSpeed = 5;

    public string UniqueID = string.Empty;
    public bool disableWhenUnlocking = true;

	private bool doHighlight;
	private bool lockHighlight;
	private Material matFade;
	private Renderer matRenderer;
	private float matFadeAlpha;
	private bool coroutineRunning;
	private bool doCoroutineRunning;
	
	public static GridBlocker GetBlocker(string id)
	{
		for(int i = 0, c = allInstances.Count; i < c; ++i)
		{
			GridBlocker blocker = allInstances[i];
			if(blocker.UniqueID == id)
			{
				return blocker;
			}
		}
		return null;
	}

	public AreaSubGrid[] subGrids;
	[System.NonSerialized]
	public ForestIndicator indicator;
	public List<GameObject> UnlockTargets;
	public List<GridBlocker> UnlockGameObjectALL = new List<GridBlocker>(); 
	public string[] UnlockDependancyALL;
	public List<GridBlocker> UnlockGameObjectANY = new List<GridBlocker>(); 
	public string[] UnlockDependancyANY;
	public bool autoUnlock;
	
	public bool blocked = true; 

	public List<GridBlocker> importantChildren = new List<GridBlocker>();
	public List<GridBlocker> children = new List<GridBlocker>();

	Vector3 _centerPos;
	public Vector3 centerPos { get { return _centerPos; } }
	
	void SetCenterPos(Vector3 value)
	{
		_centerPos = value;
	}
	
	[ContextMenu("Clear mesh")]
	public void Clear()
	{
		Collider[] colliders = GetComponents<Collider>();
		for(int i=0;i<colliders.Length;++i)
		{
		    if (Application.isPlaying)
				Destroy(colliders[i]);
			else
				DestroyImmediate(colliders[i]);
		}

		MeshFilter[] renderers = GetComponents<MeshFilter>();
		for(int i=0;i<renderers.Length;++i)
		{
			if (Application.isPlaying)
                Destroy(renderers[i]);
			else
				DestroyImmediate(renderers[i]);
		}
	}

	private int lastCanUnblockFrame = -1;
    private bool canUnblockCached = false;

    public bool CanUnblock()
    {
        if (lastCanUnblockFrame != Time.frameCount)
        {
            lastCanUnblockFrame = Time.frameCount;
            for (int i = 0; i < UnlockDependancyALL.Length; ++i)
            {
                if (!BlockerManager.Instance.IsBlockerUnlocked(UnlockDependancyALL[i]))
                {
                    canUnblockCached = false;
                    return canUnblockCached;
                }
            }
            if (UnlockDependancyANY != null && UnlockDependancyANY.Length > 0)
            {
                for (int i = 0; i < UnlockDependancyANY.Length; ++i)
                {
                    if (BlockerManager.Instance.IsBlockerUnlocked(UnlockDependancyANY[i]))
                    {
                        canUnblockCached = true;
                        return canUnblockCached;
                    }
                }
            }
            canUnblockCached = UnlockDependancyANY == null || UnlockDependancyANY.Length == 0;
        }
		return canUnblockCached;
    }

    private int lastCanBlockFrame = -1;
    private bool canBlockCached = false;

    public bool CanBlock()
    {
        if (BlockerManager.Instance.CanLockAreas == false)
            return false;
		if(lastCanBlockFrame != Time.frameCount)
		{
	        lastCanBlockFrame = Time.frameCount;
	        canBlockCached = true;
	        if (canBlockCached)
	        {
				if (subGrids != null)
	            	canBlockCached = BlockerManager.Instance.IsGridOccupied(ref subGrids) == false;
	        }

			for(var i = 0; i < BuildingManager.Instance.MovedBuildings.Count && canBlockCached; ++i)
	        {
				var building = BuildingManager.Instance.MovedBuildings[i];
				if(building == null) continue;

	            AreaSubGrid buildingReservedArea = BlockerManager.Instance.GetReservedAreaFor(building);
	            if (buildingReservedArea != null)
	            {
					for(var j = 0; j < subGrids.Length; ++j)
						if (subGrids[j].Intersects(buildingReservedArea))
						{
							canBlockCached = false;
							break;
						}
	            }
	            else
	            {
	                canBlockCached = false;
	            }
	        }

	        if (canBlockCached)
	        {
	            List<GridBlocker> checkedChildren = new List<GridBlocker>();
	            if (!AllChildrenLocked(true, checkedChildren))
	                canBlockCached = false;
	        }
		}
        return canBlockCached;
    }

    public bool AnyParentUnlocked(GridBlocker ignore = null)
    {
        for (int i = 0; i < UnlockGameObjectANY.Count; ++i)
        {
            GridBlocker parent = UnlockGameObjectANY[i];
            if (parent == null)
                continue;
            if (parent == ignore)
                continue;
            if (BlockerManager.Instance.IsBlockerUnlocked(parent.UniqueID))
                return true;
        }
        return false;
    }

    public bool AllChildrenLocked(bool ignoreChildrenWithUnlockedParents = true, List<GridBlocker> checkedChildren = null)
    {
        for (int i = 0; i < children.Count; ++i)
        {
            GridBlocker child = children[i];
            if (checkedChildren != null)
            {
                if (checkedChildren.Contains(child))
                    continue;
                checkedChildren.Add(child);
            }
            bool isChildOk = true;
            if (BlockerManager.Instance.IsBlockerUnlocked(child.UniqueID))
                isChildOk = false;
            else if (!child.AllChildrenLocked(ignoreChildrenWithUnlockedParents, checkedChildren))
               isChildOk = false;
            if (ignoreChildrenWithUnlockedParents && child.AnyParentUnlocked(this))
                isChildOk = true;
            if (!isChildOk)
                return false;
        }
        return true;
    }

	[ContextMenu("Generate Mesh")]
	public void GenerateMesh()
	{
		float gridSize = BlockerManager.grid.sideLength;
		int gridCount = 0;
		for(int i = 0; i < subGrids.Length; ++i)
		{
			AreaSubGrid asg = subGrids[i];
			if(!asg.useGrid)
				continue;
			++gridCount;
		}

        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
		Collider cl = GetComponent<Collider>(); 
		if(!cl)
			cl = gameObject.AddComponent<MeshCollider>();
		if(cl)
		{
			cl.hideFlags = HideFlags.HideAndDontSave;
			cl.enabled = false;
		}
		MeshFilter filter = GetComponent<MeshFilter>();
		if(!filter)
			filter = gameObject.AddComponent<MeshFilter>();
		if(filter)
		{
			filter.hideFlags = HideFlags.HideAndDontSave;
		}

		CombineInstance[] combine = new CombineInstance[gridCount];
		int index = 0;
		SetCenterPos(Vector3.zero);
		int vertexCount = 0;
		int j;
		for (int i = 0; i < subGrids.Length; ++i)
		{
			AreaSubGrid asg = subGrids[i];
			if(!asg.useGrid)
				continue;
			
			Vector3[] newVertices = new Vector3[(asg.gridWidth+1) * (asg.gridHeight+1)];

			Vector3 sub_origin = new Vector3((asg.gridWidth / 2) * gridSize + asg.origin.x, 0, (asg.gridHeight / 2) * gridSize + asg.origin.y) + BlockerManager.grid.origin + new Vector3(0, 10f, 0);
	        ToolKit.DropToGround(ref sub_origin);
			if(disableWhenUnlocking)
				sub_origin.y = sub_origin.y + 0.05f;

			int i_vertice = 0;
			for(int y = 0; y <= asg.gridHeight; y++)
			{
				for(int x = 0; x <= asg.gridWidth; x++)
				{
					Vector3 pos = new Vector3(x * gridSize + asg.origin.x, 0, y * gridSize + asg.origin.y) + BlockerManager.grid.origin;
					pos.y = sub_origin.y + 0.1f;
					newVertices[i_vertice] = pos;
					SetCenterPos(centerPos + pos);

					vertexCount++;
					++i_vertice;
				}
			}

			int[] indices = new int[asg.gridWidth * asg.gridHeight * 6];
			j =0;
			int ind = 0;
			for(int v = 0; v < asg.gridHeight; ++v)
			{
				for(int h = 0; h < asg.gridWidth; ++h)
				{
					indices[j] = ind;
					indices[j+2] = indices[j+3] = ind + 1;
					indices[j+1] = indices[j+4] = ind + asg.gridWidth + 1;
					indices[j+5] = ind + asg.gridWidth + 2;

					j = j+6;
					++ind;
				}
				++ind;
			}

			Mesh mesh = new Mesh();
			mesh.hideFlags = HideFlags.HideAndDontSave;
			mesh.vertices = newVertices;
			mesh.triangles = indices;
			combine[index].mesh = mesh;
			combine[index].transform = transform.worldToLocalMatrix;
			++index;
		}

		if(vertexCount > 0)
			SetCenterPos(centerPos / vertexCount);

		if(filter)
		{
			Mesh newMesh = new Mesh();
			newMesh.hideFlags = HideFlags.HideAndDontSave;
			newMesh.CombineMeshes (combine);
			newMesh.name = name + "_mesh";
			filter.mesh = newMesh;
			MeshCollider mc = cl as MeshCollider;
			if(mc)
				mc.sharedMesh = newMesh;
		}

		for(j=0;j<combine.Length;++j)
		{
			Destroy(combine[j].mesh);
		}

		if(cl)
			cl.enabled = true;
	}

	public override void Start()
	{
		base.Start();
		matRenderer = GetComponent<Renderer>();
		GenerateMesh();
		if(Application.isPlaying)
		{
			// Register with blocker manager
			BlockerManager.Instance.AddGridBlocker(this);
			if(matRenderer)
			{
                if (matBlueHighlight == null)
                {
					matBlueHighlight = new Material(matRenderer.sharedMaterial);
					matBlueHighlight.name = "Shared gridblocker material";
					matBlueHighlight.SetFloat("_Alpha", 0f);
					matBlueHighlight.SetFloat("_Add", 0f);
				}

                if (matRedHighlight == null)
                {
					matRedHighlight = new Material(matBlueHighlight);
					matRedHighlight.name = "Highlighted gridblocker material";
					matRedHighlight.SetFloat("_Alpha", 0f);
					matRedHighlight.SetFloat("_Add", 0f);
				}

                if (matLowTransparency == null)
                {
					matLowTransparency = new Material(matBlueHighlight);
					matLowTransparency.name = "Highlighted Empty gridblocker material";
					matLowTransparency.SetFloat("_Alpha", 0f);
					matLowTransparency.SetFloat("_Add", 0f);
				}

                if (matFade == null)
                {
					matFade = new Material(matBlueHighlight);
					matFade.name = "Fade highlighted gridblocker material";
					matFade.SetFloat("_Alpha", 0f);
					matFade.SetFloat("_Add", 0f);
				}
				matRenderer.sharedMaterial = matBlueHighlight;
			}
		}
		ResetDependancies();
	}

	[ContextMenu("Update dependencies")]
	public void ResetDependancies()
	{
        if (UnlockDependancyALL != null)
        {
            UnlockGameObjectALL.Clear();
            foreach (var id in UnlockDependancyALL)
            {
                GridBlocker blocker = GetBlocker(id);
                if (blocker)
                {
                    UnlockGameObjectALL.Add(blocker);
                    blocker.AddImportantChild(this);
                }
            }
        }
        if (UnlockDependancyANY != null)
        {
            UnlockGameObjectANY.Clear();
            foreach (var id in UnlockDependancyANY)
            {
                GridBlocker blocker = GetBlocker(id);
                if (blocker)
                {
                    UnlockGameObjectANY.Add(blocker);
                    blocker.AddChild(this);
                }
            }
        }
	}

    public void AddImportantChild(GridBlocker blocker)
    {
        if (importantChildren.Contains(blocker)) 
            return;
        importantChildren.Add(blocker);
    }

    public void AddChild(GridBlocker blocker)
    {
        if (children.Contains(blocker))
            return;
        children.Add(blocker);
    }

	void Awake()
	{
        allInstances.Add(this);
		if(Application.isPlaying)
		{
			AddListeners();
		}
	}

	public override void OnDestroy()
	{
		allInstances.Remove(this);
		if(indicator)
		{
			indicator.Remove();
		}
		if(doHighlight)
			HighlightRunning = false;
		base.OnDestroy();
		if(Application.isPlaying)
		{
			RemoveListeners();
		}
		Clear();
	}
	
	void AddListeners()
	{
		onRelease += OnReleased;
	}

	void RemoveListeners()
	{
		onRelease -= OnReleased;
	}
	
	private IEnumerator PulseHighlight()
	{
		coroutineRunning = false;
		if(
#if UNITY_EDITOR
                true &&
#endif
                doCoroutineRunning == false && doHighlight)
		{
			doCoroutineRunning = true;
			yield return null;
			if(!HighlightRunning)
				StartCoroutine(DoHighlight());
			if(doCoroutineRunning)
			{
				if(matRenderer && matFade)
					matRenderer.sharedMaterial = matFade;
				while(doCoroutineRunning && matFadeAlpha < 1)
				{
					matFadeAlpha += Time.deltaTime * highFadeSpeed;
					if(matFadeAlpha > 1)
						matFadeAlpha = 1;
					if(matFade)
					{
						matFade.SetFloat("_Alpha", matFadeAlpha);
						if(!blocked && CanBlock() && lockHighlight)
							matFade.SetFloat("_Add", matFadeAlpha);
						else
							matFade.SetFloat("_Add", 0f);
					}
					yield return null;
				}
				while(doCoroutineRunning && highPulseAlpha < 0.99f)
					yield return null;
				while(doCoroutineRunning)
				{
					if(matRenderer)
						matRenderer.sharedMaterial = blocked || !CanBlock() ? matRedHighlight : matLowTransparency; 
					yield return null;
				}
			}
			doCoroutineRunning = false;
		}
	}

	private void HideHighlight()
	{
		if(matRenderer)
			matRenderer.sharedMaterial = matBlueHighlight;
	}

	private IEnumerator DoHighlight()
	{
		if(HighlightRunning)
			yield break;
		HighlightRunning = true;
		while(
#if UNITY_EDITOR
                true && 
#endif
                HighlightRunning)
		{
			highPulseAlpha = Mathf.Sin(Time.realtimeSinceStartup * highPulseSpeed) * 0.25f + 0.75f;
			matRedHighlight.SetFloat("_Alpha", highPulseAlpha);
			matLowTransparency.SetFloat("_Alpha", highPulseAlpha);
			if(lockHighlight)
				matLowTransparency.SetFloat("_Add", highPulseAlpha);
			yield return null;
		}
	}

    private void OnReleased(TouchableObject obj)
    {
        if (BuildingManager.Instance.IsBuildingBeingMoved())
            return;

        if (GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
            return;

        if (UICamera.isOverUI)
            return;

        if (GUIManager.Instance != null && GUIManager.Instance.AnyInGameWindowVisible)
            return;

        if (!TutorialsManager.Instance.CanUnblockArea())
        {
            string text = Language.Get("NOT_AVAILABLE_YET", "Errors");
            GUIManager.Instance.ShowImportantMessage(text);
            return;
        }

        ForestIndicator.RemoveAllIndicators();

        if (TutorialsManager.Instance != null && TutorialsManager.Instance.CanUnblockArea() == false)
        {
            Highlight(false);
            return;
        }

        if (!blocked)
        {
            lockHighlight = true;
            if (BlockerManager.Instance.CanLockAreas)
            {
                if (TutorialsManager.Instance != null && TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipRegrowForest)
                {
                    TutorialElementDescriptor descriptor = new TutorialElementDescriptor(eHLElement.REGROW_FOREST,
                    eBuildingType.NONE, eHighlightBehaviour.DEFAULT);
                    TutorialsManager.Instance.TutorialElementClicked(descriptor);

                    return;
                }
            }

            if (!CanBlock())
            {
                return;
            }
        }
        else
        {
            if (!CanUnblock()) // see if we can unlock it or not
            {
                if (GUIManager.Instance)
                {
                    string text = Language.Get("UI_UNLOCK_AREA_REQUIREMENT", "Text");
                    GUIManager.Instance.ShowImportantMessage(text);
                }
                Highlight(false);
                return;
            }
        }
        Highlight(true);

        if (RtsCamera.instance)
        {
            RtsCamera.instance.JumpTo(GetCenterPosition(), true);
            RtsCamera.instance.ForcedUpdate();
        }

        UIPanel panel;
        YesNoDialog dialog;
        bool unblockCurrency;
        if (GUIManager.Instance)
        {
            panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.YESNO, true);
            if (panel)
            {
                dialog = panel.GetComponent<YesNoDialog>();
                if (dialog)
                {
                    dialog.SetTitleText(Language.Get(blocked ? "UNLOCK_AREA" : "LOCK_AREA", "Sheet1"));
                    dialog.SetButtonSprite(blocked ? "radial_unlock_area" : "Forest_regrow_radial");

                    unblockCurrency = BlockerManager.Instance.RequiresSkull(UniqueID);
                    if (unblockCurrency)
                    {
                        dialog.SetPrice(BlockerManager.Instance.GetNextUnblockPriceSkulls(UniqueID));
                    }
                    else
                    {
                        dialog.SetPrice(BlockerManager.Instance.GetNextUnblockPrice());
                    }
                    dialog.Blocker = this;
                    dialog.SetCurrency(unblockCurrency);
                }
            }
        }
    }
	
	private IEnumerator HighlightFade(float delay)
	{
		if(
#if UNITY_EDITOR
		    true &&
#endif
		    coroutineRunning == false && doHighlight == false)
		{
			coroutineRunning = true;
			if(delay > 0)
			{
				float rTime = Time.realtimeSinceStartup + delay;
				while(coroutineRunning && rTime > Time.realtimeSinceStartup)
				{
						yield return null;
				}
			}
			if(coroutineRunning)
			{
				if(doCoroutineRunning)
					doCoroutineRunning = false;
				else
					matFadeAlpha = highPulseAlpha;
				yield return null;

				if(!coroutineRunning)
					yield break;
				if(matRenderer && matFade)
					matRenderer.sharedMaterial = matFade;

				while(coroutineRunning && matFadeAlpha > 0)
				{
					matFadeAlpha -= Time.deltaTime * highFadeSpeed;
					if(matFadeAlpha < 0)
						matFadeAlpha = 0;
					if(matFade)
					{
						matFade.SetFloat("_Alpha", matFadeAlpha);
						if(!blocked && CanBlock() && lockHighlight)
							matFade.SetFloat("_Add", matFadeAlpha);
						else
							matFade.SetFloat("_Add", 0f);
					}
					yield return null;
				}
				if(coroutineRunning)
				{
					HideHighlight();
					coroutineRunning = false;
				}
			}
		}
	}

	public void YesClicked()
	{
		if(BlockerManager.Instance.RequiresSkull(UniqueID))
		{
			int price = BlockerManager.Instance.GetNextUnblockPriceSkulls(UniqueID);
			int skulls = GameManager.Instance.GetSkullAmount();
			if(skulls < price)
            {
				Highlight(false);
				GUIManager.Instance.ShowNotEnoughSkullsDialog(price - skulls);
				GUIManager.Instance.HideCurrentInGamePanel();
			}
			else
			{
				EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(blocked ? PirateEventCreator.SkullUseTarget.GridBlockerUnlocked : PirateEventCreator.SkullUseTarget.GridBlockerLocked, price, true));

				GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - price);
				EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, price, "Grid blocker " + (blocked ? "unlocked" : "locked")));
				GUIManager.Instance.HideCurrentInGamePanel();
				if(BlockerManager.Instance)
				{
					if(blocked)
						BlockerManager.Instance.AddUnBlockedGrid(this);
					else
						BlockerManager.Instance.RemoveUnBlockedGrid(this);

					BlockerManager.Instance.CheckForAutoUnlock();
				}
				else
				{
					Debug.LogError("Fatal error. BlockerManager instance doesn't exist");
				}
				Highlight(false);
				AudioManager.sharedInstance.PlaySound("unlock_area", true);
				Block(!blocked);
			}
		}
		else
		{
			StartCoroutine(BuyLocked());
		}
	}
	
	private IEnumerator BuyLocked()
	{
		int price = BlockerManager.Instance.GetNextUnblockPrice();
		int currentGold = GameManager.Instance.LocalPlayerGoldAmount();
		if(price > currentGold)
		{
			UIPanel notEnoughPanel = GUIManager.Instance.ShowNotEnoughResourcesDialog(price - currentGold, 0);
			while(GUIManager.Instance.NotEnoughDialogOpen)
				yield return null;
			if(notEnoughPanel)
				Destroy(notEnoughPanel.gameObject);
			currentGold = GameManager.Instance.LocalPlayerGoldAmount();
			if(price > currentGold)
			{
				Highlight(false);
				if(GUIManager.Instance)
				{
					string text = Language.Get("NOT_ENOUGH_GOLD", "Sheet1");
					GUIManager.Instance.ShowImportantMessage(text);
					GUIManager.Instance.HideCurrentInGamePanel();
				}
				yield break;
			}
		}

        GameManager.Instance.RemoveGold(price);
        EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.GOLD, price, "Grid blocker" + (blocked ? "unlocked" : "locked")));
		GUIManager.Instance.HideCurrentInGamePanel();
		if(BlockerManager.Instance)
		{
			if(blocked)
				BlockerManager.Instance.AddUnBlockedGrid(this);
			else
				BlockerManager.Instance.RemoveUnBlockedGrid(this);
			
			BlockerManager.Instance.CheckForAutoUnlock();
        }
		else
		{
			Debug.LogError("Fatal error. BlockerManager instance doesn't exist");
		}
        Highlight(false);
        AudioManager.sharedInstance.PlaySound("unlock_area", true);
        Block(!blocked);
	}
	
	void ShowRegrowIndicator()
	{
        if (blocked)
            return;

		int forestBlockerIndicatorCount = PlayerPrefs.GetInt("RegrowForestCount", 0);
        if (forestBlockerIndicatorCount < 5)
        {
            if (indicator == null)
            {
                indicator = ForestIndicator.Create(this, 60, 3);
                forestBlockerIndicatorCount++;
                PlayerPrefs.SetInt("RegrowForestCount", forestBlockerIndicatorCount);
            }
        }
	}

	/// <summary>
	/// Locks (true) or unlocks (false) the area: its sub grids become Blocked or Free on the
	/// building grid, the unlock targets show only while locked, and a blocker that is disabled
	/// when unlocking hides itself.
	/// </summary>
	public void Block(bool block)
	{
		blocked = block;
		if(BlockerManager.Instance)
			BlockerManager.Instance.SetGridBlockStatus(subGrids, block ? AreaGrid.Status.Blocked : AreaGrid.Status.Free);
		if(UnlockTargets != null)
		{
			for(int i = 0; i < UnlockTargets.Count; ++i)
			{
				if(UnlockTargets[i])
					UnlockTargets[i].SetActive(block);
			}
		}
		if(disableWhenUnlocking)
			gameObject.SetActive(block);
	}

    public void UnBlock()
    {
		Block(false);
    }

	public Vector3 GetCenterPosition()
	{
		return cachedCollider.bounds.center;
	}

	public void Highlight(bool val)
	{
		if(doHighlight == val)
			return;
		if(val == false)
		{
            lockHighlight = false;
        }
		float delay = 0;
        doHighlight = val;
		if(doHighlight)
		{
			StartCoroutine(PulseHighlight());
		}
		else
		{
			StartCoroutine(HighlightFade(delay));
		}
	}
}
