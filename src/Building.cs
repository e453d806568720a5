using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building in a stronghold or camp. It keeps its level and hit points, moves on the building
/// grid, is placed, constructed and upgraded against the server clock, stores and produces gold
/// and rum through its BuildingData, and opens its radial menu when tapped. Its look comes from
/// the model prefab of its level (levelPrefabsString), loaded from Resources or from the
/// "buildings" asset bundle.
/// </summary>
public class Building : MonoBehaviour
{
	public enum HighlightStatus
	{
		OFF,
		RED
	}

	#region Registry

	private static List<Building> allInstances = new List<Building>();

	/// <summary>
	/// Every building that has woken and is not destroyed yet, in creation order.
	/// </summary>
	public static List<Building> AllInstances
	{
		get { return allInstances; }
	}

	public static void ClearInstances()
	{
		allInstances.Clear();
	}

	/// <summary>
	/// The first standing building of the type, or null.
	/// </summary>
	public static Building GetBuilding(eBuildingType type)
	{
		for (int i = 0; i < allInstances.Count; i++)
		{
			Building building = allInstances[i];
			if (building != null && !building.Destroyed && building.buildingType == type)
			{
				return building;
			}
		}
		return null;
	}

	public static List<Building> GetAllBuildingsByType(eBuildingType type)
	{
		List<Building> result = new List<Building>();
		for (int i = 0; i < allInstances.Count; i++)
		{
			Building building = allInstances[i];
			if (building != null && building.buildingType == type)
			{
				result.Add(building);
			}
		}
		return result;
	}

	/// <summary>
	/// The standing buildings whose position lies within range of center on the ground plane;
	/// true when there is any.
	/// </summary>
	public static bool GetBuildingsInRange(out List<Building> results, Vector3 center, float range)
	{
		results = new List<Building>();
		float rangeSquared = range * range;
		for (int i = 0; i < allInstances.Count; i++)
		{
			Building building = allInstances[i];
			if (building == null || building.Destroyed)
			{
				continue;
			}
			if (ToolKit.SqrDistance2D(center, building.position) <= rangeSquared)
			{
				results.Add(building);
			}
		}
		return results.Count > 0;
	}

	private static bool rangeIndicatorsActive;

	/// <summary>
	/// Shows or hides the range ring of every building that has a range (the towers and traps).
	/// </summary>
	public static void SetRangeIndicatorActive(bool active)
	{
		rangeIndicatorsActive = active;
		for (int i = 0; i < allInstances.Count; i++)
		{
			Building building = allInstances[i];
			if (building != null)
			{
				building.ShowRangeIndicator(active);
			}
		}
	}

	private static Material sharedConstructionVisualizerMat;

	/// <summary>
	/// The material of the footprint plane shown under buildings while they are moved. All planes
	/// share it, so the shader's _VisualizerAlpha fades them together.
	/// </summary>
	public static Material SharedConstructionVisualizerMat
	{
		get { return sharedConstructionVisualizerMat; }
	}

	/// <summary>
	/// Recomputes the normals of every mesh under obj, for pieces instantiated at run time.
	/// </summary>
	public static void CalculateNormals(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		MeshFilter[] filters = obj.GetComponentsInChildren<MeshFilter>(true);
		for (int i = 0; i < filters.Length; i++)
		{
			if (filters[i].sharedMesh != null)
			{
				filters[i].sharedMesh.RecalculateNormals();
			}
		}
	}

	#endregion

	#region Setup (set on the prefab)

	public eBuildingType buildingType;
	public eBuildingClass buildingClass;
	public eEventType buildingEvent;

	/// <summary>
	/// The model prefab of each level, indexed by level; levels past the end use the last one.
	/// </summary>
	public string[] levelPrefabsString;

	/// <summary>
	/// Takes the level models from the "buildings" asset bundle instead of Resources.
	/// </summary>
	public bool LoadFromAssetBundle;

	/// <summary>
	/// The point of the building that is its centre on the grid, when the pivot is not.
	/// </summary>
	public Transform centerAnchor;

	public float rotationOffset;
	/// <summary>
	/// Turn of the level model around the building's up axis, in degrees.
	/// </summary>
	public float levelRotation;

	public bool buildable = true;
	public bool canMove = true;

	public string constructionSound = string.Empty;
	public GameObject ConstructionFinishedEffect;

	public string animTraining = string.Empty;
	public bool AllowAnimationCulling = true;
	public bool bPlayRandomAnimations = true;

	/// <summary>
	/// Height above the pivot where the bars of the building are shown.
	/// </summary>
	public float barHeight = 3.5f;

	/// <summary>
	/// The content of this building's window tabs (resource paths of tab prefabs), which its
	/// window loads; an empty one keeps the window's own.
	/// </summary>
	public string tab1prefab;
	public string tab2prefab;
	public string tab3prefab;

	#endregion

	#region State

	[NonSerialized]
	public Vector3 position;
	[NonSerialized]
	public Vector3 originalPosition;

	[NonSerialized]
	public bool Placed;
	[NonSerialized]
	public bool buildingStarted;
	[NonSerialized]
	public bool canPlace = true;
	[NonSerialized]
	public bool prevCanPlace = true;
	[NonSerialized]
	public List<Building> buildingBlockers = new List<Building>();
	[NonSerialized]
	public eBuildingMoveMode MoveMode;
	[NonSerialized]
	public bool requestOpenBuildingWindow = true;

	[NonSerialized]
	public bool enemyBuilding;
	[NonSerialized]
	public bool friendBuilding;
	[NonSerialized]
	public bool Destroyed;
	[NonSerialized]
	public bool merged;
	[NonSerialized]
	public bool Initialized;
	[NonSerialized]
	public bool LevelModelLoaded;

	[NonSerialized]
	public int Hitpoints = 100;
	[NonSerialized]
	public int maxHitpoints = 100;

	[NonSerialized]
	public bool m_bUpgrading;
	[NonSerialized]
	public bool m_bConstructing;
	[NonSerialized]
	public DateTime ConstructionStarted;
	[NonSerialized]
	public DateTime ConstructionReady;
	[NonSerialized]
	public float BuildingTime;

	[NonSerialized]
	public GameObject ConstructionHighlight;
	[NonSerialized]
	public GameObject buildingIndicator;
	[NonSerialized]
	public GameObject FreeUpgradeIndicator;
	[NonSerialized]
	public BuildingFires m_BuildingFires;

	[NonSerialized]
	public bool IsControlled;
	[NonSerialized]
	public int RaidableGold;
	[NonSerialized]
	public int RaidableRum;

	public Action<Building> onUpgradeFinished;

	protected BuildingData data;

	private int level;
	private Transform mCachedTransform;
	private GameObject mCachedGameObject;
	private Collider mCachedCollider;
	private Collider aiCollider;

	private GameObject levelModel;
	private int levelModelIndex = -1;
	private Animation levelAnimation;
	private float nextRandomAnimationTime;

	private GameObject visualizerPlane;
	private GameObject rangeIndicator;
	private List<GameObject> scaffolds = new List<GameObject>();

	private UIPanel constructionBar;
	private ConstructionBar constructionBarScript;
	private bool constructionBarVisible = true;
	private UIPanel trainingBar;
	private ConstructionBar trainingBarScript;
	private bool trainingBarVisible = true;
	private UIPanel raidMissionBar;
	private ConstructionBar raidMissionBarScript;
	private bool raidMissionBarVisible = true;

	private bool pressed;
	private Vector3 pressedScreenPosition;
	private bool radialMenuOpen;

	private HighlightStatus highlightStatus = HighlightStatus.OFF;
	private Dictionary<Renderer, Color> highlightOriginalColors = new Dictionary<Renderer, Color>();

	private float stunnedUntil;
	private float controlledUntil;
	private int goldLooted;
	private int rumLooted;

	private MeshMerger meshMerger;
	private Mesh mergedMesh;
	private int mergedColorStart = -1;
	private int mergedColorEnd = -1;

	#endregion

	#region Properties

	public Transform cachedTransform
	{
		get
		{
			if (mCachedTransform == null)
			{
				mCachedTransform = transform;
			}
			return mCachedTransform;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (mCachedGameObject == null)
			{
				mCachedGameObject = gameObject;
			}
			return mCachedGameObject;
		}
	}

	public Collider cachedCollider
	{
		get
		{
			if (mCachedCollider == null)
			{
				mCachedCollider = GetComponent<Collider>();
			}
			return mCachedCollider;
		}
	}

	/// <summary>
	/// The collider units aim at: the collider of the level model, or the building's own collider
	/// while there is no model.
	/// </summary>
	public Collider AiCollider
	{
		get { return (aiCollider != null) ? aiCollider : cachedCollider; }
	}

	public bool HasAiCollider
	{
		get { return AiCollider != null; }
	}

	/// <summary>
	/// The saved state of the building; UpdateData copies the building's state into it.
	/// </summary>
	public BuildingData Data
	{
		get { return data; }
		set { data = value; }
	}

	public bool HasData
	{
		get { return data != null; }
	}

	/// <summary>
	/// The current level. Changing it after the building started swaps in the model of the new
	/// level.
	/// </summary>
	public int Level
	{
		get { return level; }
		set
		{
			if (level == value)
			{
				return;
			}
			level = value;
			if (Initialized)
			{
				SwitchModel(level);
			}
		}
	}

	/// <summary>
	/// The level the building starts with; its model is loaded when the building starts.
	/// </summary>
	public int InitLevel
	{
		set
		{
			level = value;
			if (Initialized)
			{
				SwitchModel(level);
			}
		}
	}

	public bool Upgrading
	{
		get { return m_bUpgrading; }
		set { m_bUpgrading = value; }
	}

	#endregion

	#region Unity

	protected virtual void Awake()
	{
		mCachedTransform = transform;
		mCachedGameObject = gameObject;
		mCachedCollider = GetComponent<Collider>();
		position = mCachedTransform.position;
		if (!allInstances.Contains(this))
		{
			allInstances.Add(this);
		}

		if (BuildingManager.Instance != null)
		{
			if (buildingClass == eBuildingClass.NONE)
			{
				buildingClass = BuildingManager.Instance.GetBuildingClassFor(buildingType);
			}
			BuildingBaseData baseData = BuildingManager.Instance.GetBuildingDataByType(buildingType);
			if (baseData != null && buildingEvent == eEventType.NONE)
			{
				buildingEvent = baseData.EventType;
			}
		}

		if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.IsHostile())
		{
			enemyBuilding = true;
		}
	}

	public virtual void Start()
	{
		SwitchModel(level);
		InitConstructionVisualizerPlane();
		if (m_bUpgrading && buildingClass != eBuildingClass.WALL)
		{
			CreateScaffolds();
		}
		if (rangeIndicatorsActive)
		{
			ShowRangeIndicator(true);
		}
		Initialized = true;
		nextRandomAnimationTime = Time.time + UnityEngine.Random.Range(5f, 20f);
	}

	protected virtual void Update()
	{
		if (IsControlled && controlledUntil > 0f && Time.time >= controlledUntil)
		{
			IsControlled = false;
			controlledUntil = 0f;
		}

		if (m_bUpgrading && !enemyBuilding && !friendBuilding && NetworkManager.GetCurrentUTCTime() >= ConstructionReady)
		{
			FinishUpgrade(false);
		}

		if (!enemyBuilding && !friendBuilding && data != null && data.ActiveRaidMission != null && NetworkManager.GetCurrentUTCTime() >= data.ActiveRaidMission.missionEndTime)
		{
			data.FinishRaidMission();
		}

		if (bPlayRandomAnimations && Time.time >= nextRandomAnimationTime)
		{
			nextRandomAnimationTime = Time.time + UnityEngine.Random.Range(10f, 30f);
			PlayRandomAnimation();
		}
	}

	protected virtual void LateUpdate()
	{
		UpdateBars();
	}

	public virtual void OnDisable()
	{
		RemoveBar(ref constructionBar, ref constructionBarScript);
		RemoveBar(ref trainingBar, ref trainingBarScript);
		RemoveBar(ref raidMissionBar, ref raidMissionBarScript);
	}

	public virtual void OnDestroy()
	{
		allInstances.Remove(this);
		if (BuildingManager.Instance != null && BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			BuildingManager.Instance.RemoveFromMovedBuilding(this);
		}
		RemoveBar(ref constructionBar, ref constructionBarScript);
		RemoveBar(ref trainingBar, ref trainingBarScript);
		RemoveBar(ref raidMissionBar, ref raidMissionBarScript);
		if (buildingIndicator != null)
		{
			Destroy(buildingIndicator);
		}
		if (FreeUpgradeIndicator != null)
		{
			Destroy(FreeUpgradeIndicator);
		}
		if (ConstructionHighlight != null)
		{
			Destroy(ConstructionHighlight);
		}
	}

	#endregion

	#region Model

	/// <summary>
	/// Puts the model of the given level under the building. Nothing changes while the model of
	/// that level is already there. Without a prefab for the level the building stays without a
	/// model and LevelModelLoaded stays false.
	/// </summary>
	protected virtual void SwitchModel(int modelLevel)
	{
		if (levelPrefabsString == null || levelPrefabsString.Length == 0)
		{
			return;
		}
		int index = Mathf.Clamp(modelLevel, 0, levelPrefabsString.Length - 1);
		if (index == levelModelIndex && levelModel != null)
		{
			return;
		}

		UnityEngine.Object prefab = ResourceManager.Load(levelPrefabsString[index], LoadFromAssetBundle ? "buildings" : null);
		if (prefab == null)
		{
			Debug.LogWarning("No model " + levelPrefabsString[index] + " for " + buildingType + " level " + modelLevel);
			return;
		}
		GameObject model = Instantiate(prefab) as GameObject;
		if (model == null)
		{
			return;
		}

		if (levelModel != null)
		{
			Destroy(levelModel);
		}
		levelModel = model;
		levelModelIndex = index;
		Transform modelTransform = model.transform;
		modelTransform.parent = cachedTransform;
		modelTransform.localPosition = Vector3.zero;
		modelTransform.localRotation = Quaternion.Euler(0f, levelRotation, 0f);

		aiCollider = model.GetComponentInChildren<Collider>();

		levelAnimation = model.GetComponentInChildren<Animation>();
		if (levelAnimation != null)
		{
			levelAnimation.cullingType = AllowAnimationCulling ? AnimationCullingType.BasedOnRenderers : AnimationCullingType.AlwaysAnimate;
		}
		highlightOriginalColors.Clear();
		if (highlightStatus != HighlightStatus.OFF)
		{
			HighlightStatus status = highlightStatus;
			highlightStatus = HighlightStatus.OFF;
			Highlight(status);
		}
		LevelModelLoaded = true;
		PlayAnimation("Idle");
	}

	/// <summary>
	/// Takes the stats of the current level again: hit points and storages, and the model.
	/// </summary>
	public void ReloadLevelData()
	{
		BuildingLevel levelData = (BuildingManager.Instance != null) ? BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, Mathf.Max(level, 1)) : null;
		if (levelData != null)
		{
			maxHitpoints = levelData.hitpoints;
			Hitpoints = maxHitpoints;
			if (data != null)
			{
				data.HitPoints = maxHitpoints;
				data.GoldStorageSpace = levelData.storage1;
				data.RumStorageSpace = levelData.storage2;
				data.Range = levelData.range;
				data.FireRate = levelData.attackspeed;
				data.DamageFalloff = levelData.damageFalloff;
				data.RangeFalloff = levelData.rangeFalloff;
				data.SetDamage(levelData.damage);
			}
		}
		if (data != null)
		{
			data.Level = level;
		}
		if (Initialized)
		{
			SwitchModel(level);
		}
	}

	/// <summary>
	/// Plays a clip of the level model; crossFade blends it in, otherwise it starts at once.
	/// </summary>
	public void PlayAnimation(string clipName, bool crossFade = true)
	{
		if (levelAnimation == null || string.IsNullOrEmpty(clipName) || levelAnimation.GetClip(clipName) == null)
		{
			return;
		}
		if (crossFade)
		{
			levelAnimation.CrossFade(clipName);
		}
		else
		{
			levelAnimation.Play(clipName);
		}
	}

	private void PlayRandomAnimation()
	{
		if (levelAnimation == null || m_bUpgrading || Destroyed)
		{
			return;
		}
		if (levelAnimation.GetClip("Random_Event01") != null && !levelAnimation.isPlaying)
		{
			levelAnimation.Play("Random_Event01");
			levelAnimation.CrossFadeQueued("Idle");
		}
	}

	/// <summary>
	/// The footprint plane shown under the building while it is moved.
	/// </summary>
	protected virtual void InitConstructionVisualizerPlane()
	{
		if (visualizerPlane != null || cachedCollider == null)
		{
			return;
		}
		UnityEngine.Object prefab = ResourceManager.Load("Misc/Plane_Rigged");
		if (prefab == null)
		{
			return;
		}
		visualizerPlane = Instantiate(prefab) as GameObject;
		if (visualizerPlane == null)
		{
			return;
		}
		visualizerPlane.name = "Construction Visualizer Plane";
		Transform planeTransform = visualizerPlane.transform;
		planeTransform.parent = cachedTransform;
		Vector3 center = cachedCollider.bounds.center;
		center.y = cachedTransform.position.y + 0.05f;
		planeTransform.position = center;
		planeTransform.rotation = Quaternion.identity;
		Vector3 size = cachedCollider.bounds.size;
		planeTransform.localScale = new Vector3(size.x, 1f, size.z);
		Renderer planeRenderer = visualizerPlane.GetComponentInChildren<Renderer>();
		if (planeRenderer != null)
		{
			if (sharedConstructionVisualizerMat == null)
			{
				sharedConstructionVisualizerMat = planeRenderer.sharedMaterial;
			}
			else
			{
				planeRenderer.sharedMaterial = sharedConstructionVisualizerMat;
			}
		}
	}

	/// <summary>
	/// The construction site around a building being built or upgraded.
	/// </summary>
	protected void CreateScaffolds()
	{
		if (scaffolds.Count > 0)
		{
			return;
		}
		bool large = cachedCollider != null && Mathf.Max(cachedCollider.bounds.size.x, cachedCollider.bounds.size.z) > 3f;
		UnityEngine.Object prefab = ResourceManager.Load(large ? "Particles/ConstructionLarge" : "Particles/Construction");
		if (prefab == null)
		{
			return;
		}
		GameObject scaffold = Instantiate(prefab, cachedTransform.position, Quaternion.identity) as GameObject;
		if (scaffold == null)
		{
			return;
		}
		scaffold.transform.parent = cachedTransform;
		scaffolds.Add(scaffold);
	}

	private void RemoveScaffolds()
	{
		for (int i = 0; i < scaffolds.Count; i++)
		{
			if (scaffolds[i] != null)
			{
				Destroy(scaffolds[i]);
			}
		}
		scaffolds.Clear();
	}

	private void ShowRangeIndicator(bool show)
	{
		float range = GetRange();
		if (!show || range <= 0f || Destroyed || enemyBuilding || friendBuilding)
		{
			if (rangeIndicator != null)
			{
				rangeIndicator.SetActive(false);
			}
			return;
		}
		if (rangeIndicator == null)
		{
			UnityEngine.Object prefab = ResourceManager.Load("Misc/Plane_Rigged");
			if (prefab == null)
			{
				return;
			}
			rangeIndicator = Instantiate(prefab) as GameObject;
			if (rangeIndicator == null)
			{
				return;
			}
			rangeIndicator.name = "Range Indicator";
			rangeIndicator.transform.parent = cachedTransform;
			Material rangeMaterial = ResourceManager.Load("Materials/Tower_Range") as Material;
			Renderer rangeRenderer = rangeIndicator.GetComponentInChildren<Renderer>();
			if (rangeRenderer != null && rangeMaterial != null)
			{
				rangeRenderer.sharedMaterial = rangeMaterial;
			}
		}
		rangeIndicator.transform.position = cachedTransform.position + Vector3.up * 0.1f;
		rangeIndicator.transform.rotation = Quaternion.identity;
		rangeIndicator.transform.localScale = new Vector3(range * 2f, 1f, range * 2f);
		rangeIndicator.SetActive(true);
	}

	/// <summary>
	/// Tints the building red (RED) or back to its own colours (OFF).
	/// </summary>
	public void Highlight(HighlightStatus status)
	{
		if (status == highlightStatus)
		{
			return;
		}
		highlightStatus = status;
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer buildingRenderer = renderers[i];
			if (buildingRenderer == null || buildingRenderer.sharedMaterial == null || buildingRenderer.sharedMaterial == sharedConstructionVisualizerMat)
			{
				continue;
			}
			if (status == HighlightStatus.RED)
			{
				if (!highlightOriginalColors.ContainsKey(buildingRenderer))
				{
					highlightOriginalColors[buildingRenderer] = buildingRenderer.material.color;
				}
				buildingRenderer.material.color = Color.red;
			}
			else
			{
				Color original;
				if (highlightOriginalColors.TryGetValue(buildingRenderer, out original))
				{
					buildingRenderer.material.color = original;
				}
			}
		}
		if (status == HighlightStatus.OFF)
		{
			highlightOriginalColors.Clear();
		}
	}

	/// <summary>
	/// The building is drawn through the merged mesh of merger from now on.
	/// </summary>
	public virtual void SetMerged(MeshMerger merger = null)
	{
		merged = true;
		meshMerger = merger;
	}

	/// <summary>
	/// Remembers which vertex colours of a merged mesh belong to this building.
	/// </summary>
	public void SetVertexColorIndices(Mesh mesh, int start, int end)
	{
		mergedMesh = mesh;
		mergedColorStart = start;
		mergedColorEnd = end;
	}

	/// <summary>
	/// Forgets the vertex colour range when its merged mesh is gone or the range does not fit it.
	/// </summary>
	public void ClearInvalidMeshColorIndices()
	{
		if (mergedMesh == null || mergedColorStart < 0 || mergedColorEnd > mergedMesh.vertexCount || mergedColorEnd < mergedColorStart)
		{
			mergedMesh = null;
			mergedColorStart = -1;
			mergedColorEnd = -1;
		}
	}

	/// <summary>
	/// Writes the share of hit points left into the alpha of this building's colours in the merged
	/// mesh.
	/// </summary>
	private void UpdateMergedColors()
	{
		ClearInvalidMeshColorIndices();
		if (mergedMesh == null)
		{
			return;
		}
		Color32[] colors = mergedMesh.colors32;
		if (colors == null || colors.Length < mergedColorEnd)
		{
			return;
		}
		byte alpha = (byte)(255f * Mathf.Clamp01(maxHitpoints > 0 ? (float)Hitpoints / maxHitpoints : 0f));
		for (int i = mergedColorStart; i < mergedColorEnd; i++)
		{
			colors[i].a = alpha;
		}
		mergedMesh.colors32 = colors;
	}

	internal virtual bool DisableDefensiveBuilding()
	{
		return false;
	}

	#endregion

	#region Team

	public void SetEnemy()
	{
		enemyBuilding = true;
		friendBuilding = false;
		canMove = false;
	}

	/// <summary>
	/// The buildings of an evil pirate camp are enemies to every player.
	/// </summary>
	public void SetEvil()
	{
		SetEnemy();
	}

	public void SetFriend()
	{
		friendBuilding = true;
		enemyBuilding = false;
		canMove = false;
	}

	protected virtual void AttackStarted()
	{
		pressed = false;
		ShowRangeIndicator(false);
	}

	/// <summary>
	/// Hands the building to the attacker for duration seconds; 0 gives it back.
	/// </summary>
	public void SetControlled(float duration)
	{
		IsControlled = duration > 0f;
		controlledUntil = (duration > 0f) ? Time.time + duration : 0f;
	}

	public void Stun(float duration, Vector3 pos = default(Vector3))
	{
		stunnedUntil = Mathf.Max(stunnedUntil, Time.time + duration);
	}

	public bool IsStunned()
	{
		return Time.time < stunnedUntil;
	}

	/// <summary>
	/// Units path around a standing building; a destroyed one no longer blocks them.
	/// </summary>
	public void UpdateCostOverride()
	{
		NG_NavMeshObstacle obstacle = GetComponent<NG_NavMeshObstacle>();
		if (obstacle == null)
		{
			return;
		}
		if (Destroyed)
		{
			obstacle.DisableObstacle();
		}
		else
		{
			obstacle.EnableObstacle();
		}
	}

	#endregion

	#region Placement and moving

	public virtual bool CanPlace()
	{
		return canPlace;
	}

	public bool CanMove()
	{
		return canMove && !Destroyed && !enemyBuilding && !friendBuilding && buildingType != eBuildingType.BRAWL_MERMAID;
	}

	/// <summary>
	/// Moves the building, snapped so its footprint lies on whole grid cells. forceHeightToGround
	/// drops it onto the ground; checkPlacement checks the new spot; playRandomLand plays the
	/// building's landing clip.
	/// </summary>
	public virtual void MoveTo(Vector3 pos, bool forceHeightToGround = false, bool checkPlacement = true, bool playRandomLand = true)
	{
		if (data == null || data.forceToGrid)
		{
			pos = SnapToGrid(pos);
		}
		if (forceHeightToGround)
		{
			ToolKit.DropToGround(ref pos, 100f, 0.025f);
		}
		cachedTransform.position = pos;
		position = pos;
		if (data != null)
		{
			data.Position = pos;
		}
		if (BuildingManager.Instance != null && BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			BuildingManager.Instance.buildingHasBeenMoved = true;
		}
		if (checkPlacement)
		{
			CheckPlacement();
		}
		if (playRandomLand)
		{
			PlayRandomAnimation();
		}
	}

	/// <summary>
	/// Even footprints put the pivot on a cell corner, odd ones on a cell centre.
	/// </summary>
	private Vector3 SnapToGrid(Vector3 pos)
	{
		Collider col = cachedCollider;
		if (col == null)
		{
			return pos;
		}
		bool even = (Mathf.RoundToInt(col.bounds.size.x) & 1) == 0;
		if (even)
		{
			pos.x = Mathf.FloorToInt(pos.x);
			pos.z = Mathf.FloorToInt(pos.z);
		}
		else
		{
			pos.x = Mathf.FloorToInt(pos.x) + 0.5f;
			pos.z = Mathf.FloorToInt(pos.z) + 0.5f;
		}
		return pos;
	}

	/// <summary>
	/// Checks the spot the building stands on: it must lie inside the grid on free cells and touch
	/// no other building. A building that cannot be placed shows red.
	/// </summary>
	public void CheckPlacement()
	{
		canPlace = true;
		buildingBlockers.Clear();
		if (BlockerManager.Instance != null && data != null && data.forceToGrid && BlockerManager.Instance.BlockersReceived)
		{
			AreaSubGrid area = BlockerManager.Instance.GetReservedAreaFor(this);
			if (area != null && (!BlockerManager.Instance.IsInsideGrid(area) || !BlockerManager.Instance.IsGridFree(area)))
			{
				canPlace = false;
			}
		}
		_AttachAnchors();
		if (BuildingManager.Instance != null && BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			BuildingManager.Instance.buildingInvalidPlacement = !canPlace;
			Highlight(canPlace ? HighlightStatus.OFF : HighlightStatus.RED);
		}
	}

	/// <summary>
	/// Collects the other buildings whose footprint overlaps this one's into buildingBlockers; any
	/// of them makes the spot unusable.
	/// </summary>
	protected virtual void _AttachAnchors()
	{
		if (BlockerManager.Instance == null || cachedCollider == null || !HasData)
		{
			return;
		}
		AreaSubGrid own = BlockerManager.Instance.GetReservedAreaFor(this);
		if (own == null)
		{
			return;
		}
		for (int i = 0; i < allInstances.Count; i++)
		{
			Building other = allInstances[i];
			if (other == null || other == this || other.Destroyed || !other.HasData || !other.cachedGameObject.activeSelf)
			{
				continue;
			}
			if (other.Data.forceToGrid == false)
			{
				continue;
			}
			AreaSubGrid area = BlockerManager.Instance.GetReservedAreaFor(other);
			if (area != null && own.Intersects(area))
			{
				buildingBlockers.Add(other);
			}
		}
		if (buildingBlockers.Count > 0)
		{
			canPlace = false;
		}
	}

	/// <summary>
	/// Lifts the building off the grid so it can be dragged.
	/// </summary>
	public virtual void StartMove()
	{
		if (!CanMove() || BuildingManager.Instance == null)
		{
			return;
		}
		if (BlockerManager.Instance != null && Placed && data != null && data.forceToGrid)
		{
			BlockerManager.Instance.MarkBuildingAreaAsFree(this);
		}
		BuildingManager.Instance.MoveBuilding(this);
		MoveMode = eBuildingMoveMode.MOVE_ACTIVE;
		requestOpenBuildingWindow = false;
		CheckPlacement();
	}

	/// <summary>
	/// Sets the building down where it was moved to. A new building (level 0 and not being built)
	/// placed for the server is paid for (level 1 price) and starts its construction; otherwise
	/// the new spot is stored, and sent to the server when toServer is set. A building that cannot
	/// stand where it is stays in move mode.
	/// </summary>
	public virtual void PlaceBuilding(bool snapToGrid = false, bool toServer = false)
	{
		if (BuildingManager.Instance == null || !BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			return;
		}
		if (snapToGrid)
		{
			MoveTo(cachedTransform.position, false, true, false);
		}
		if (!CanPlace())
		{
			return;
		}

		bool newBuilding = level <= 0 && !m_bUpgrading && toServer;
		if (newBuilding && !BuildingManager.Instance.PayForNewBuilding(this))
		{
			if (GUIManager.Instance != null)
			{
				GUIManager.Instance.ShowImportantMessage(Language.Get("NOT_ENOUGH_GOLD", "Sheet1"));
			}
			BuildingManager.Instance.DestroyBuilding(this, false);
			return;
		}

		bool construction = false;
		buildingStarted = true;
		Placed = true;
		MoveMode = eBuildingMoveMode.NONE;
		position = cachedTransform.position;
		BuildingManager.Instance.RemoveFromMovedBuilding(this);
		if (BlockerManager.Instance != null && data != null && data.forceToGrid)
		{
			BlockerManager.Instance.MarkBuildingAreaAsOccupied(this);
		}
		if (newBuilding)
		{
			if (AudioManager.sharedInstance != null && !string.IsNullOrEmpty(constructionSound))
			{
				AudioManager.sharedInstance.PlaySound(constructionSound, cachedGameObject, AudioRolloffMode.Linear, 15f, 50f);
			}
			construction = true;
			StartUpgrade(true);
		}
		BuildingManager.Instance.buildingInvalidPlacement = false;
		BuildingManager.Instance.buildingHasBeenMoved = false;
		if (!construction)
		{
			UpdateData(toServer, false);
		}
		if (ConstructionHighlight != null)
		{
			Destroy(ConstructionHighlight);
		}
	}

	/// <summary>
	/// Takes the building out of the stronghold: it is destroyed through BuildingManager, which
	/// frees its cells and deletes it on the server.
	/// </summary>
	public void RemoveBuilding()
	{
		Destroyed = true;
		if (BuildingManager.Instance != null && data != null && !enemyBuilding && !friendBuilding)
		{
			BuildingManager.Instance.DestroyBuilding(this, false);
			return;
		}
		if (BuildingManager.onBuildingDestroyed != null)
		{
			BuildingManager.onBuildingDestroyed(this);
		}
		Destroy(cachedGameObject);
	}

	#endregion

	#region Data

	public void UpdateData()
	{
		UpdateData(false, false);
	}

	/// <summary>
	/// Copies the building's state into its data. With save the data goes to the server for the
	/// player's own buildings: as a new building when isNew is set or the server does not know it
	/// yet, otherwise as a change. A gift sign is saved on any island (to its owner, as the
	/// manager saves the gift types).
	/// </summary>
	public void UpdateData(bool save, bool isNew)
	{
		if (data == null)
		{
			return;
		}
		data.Type = buildingType;
		data.Level = level;
		data.Position = cachedTransform.position;
		data.Rotation = cachedTransform.rotation;
		data.RotationOffset = rotationOffset;
		data.HitPoints = Hitpoints;
		data.Upgrading = m_bUpgrading;
		data.ConstructionStarted = ConstructionStarted;

		if (!save || enemyBuilding || friendBuilding || BuildingManager.Instance == null)
		{
			return;
		}
		if (GameManager.Instance == null || (!GameManager.Instance.IsInPlayerStronghold() && buildingType != eBuildingType.GIFT_SIGN))
		{
			return;
		}
		if (isNew || !BuildingManager.Instance.ContainsData(data))
		{
			BuildingManager.Instance.AddBuildingDataToBackEnd(data);
		}
		else
		{
			BuildingManager.Instance.SetBuildingData(data);
		}
		BuildingManager.Instance.InvalidateStorages();
	}

	#endregion

	#region Construction and upgrade

	public PriceData GetUpgradePriceToLevel(int toLevel)
	{
		return (BuildingManager.Instance != null) ? BuildingManager.Instance.GetPriceForLevel(buildingType, toLevel, true) : null;
	}

	/// <summary>
	/// Starts the upgrade to the next level; with pay its price is taken first (a building that
	/// cannot afford it does not start).
	/// </summary>
	public void BeginUpgrading(bool pay)
	{
		if (m_bUpgrading || BuildingManager.Instance == null)
		{
			return;
		}
		if (pay)
		{
			if (!BuildingManager.Instance.CanAfford(buildingType, level + 1))
			{
				return;
			}
			BuildingManager.Instance.PayForBuilding(buildingType, level + 1);
		}
		PirateEventCreator.BuildingUpgradeStart(buildingType, level + 1);
		StartUpgrade(true);
	}

	/// <summary>
	/// Starts the timer of the build to the next level, measured on the server clock; scaffold
	/// puts up the construction site.
	/// </summary>
	protected virtual void StartUpgrade(bool scaffold)
	{
		if (!buildable)
		{
			return;
		}
		BuildingLevel next = (BuildingManager.Instance != null) ? BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, level + 1) : null;
		m_bConstructing = level <= 0;
		m_bUpgrading = true;
		ConstructionStarted = NetworkManager.GetCurrentUTCTime();
		BuildingTime = (next != null) ? next.buildingtime : 0f;
		ConstructionReady = ConstructionStarted.AddSeconds(BuildingTime);
		if (scaffold && buildingClass != eBuildingClass.WALL)
		{
			CreateScaffolds();
		}
		UpdateData(true, false);
		if (BuildingManager.Instance != null)
		{
			BuildingManager.Instance.InvalidateConstructionCount();
			BuildingManager.Instance.UpdateCarpenterAsleep(1);
		}
	}

	/// <summary>
	/// The time until the running build is done; zero when none runs.
	/// </summary>
	public TimeSpan GetConstructionTimeLeft()
	{
		if (!m_bUpgrading)
		{
			return TimeSpan.Zero;
		}
		TimeSpan left = ConstructionReady - NetworkManager.GetCurrentUTCTime();
		return (left.Ticks > 0) ? left : TimeSpan.Zero;
	}

	/// <summary>
	/// Finishes the running build now. Unless free, the time left is paid in skulls (nothing
	/// while a main tutorial runs); without enough skulls the shortfall is offered instead.
	/// </summary>
	public void InstantFinishUpgrade(bool free)
	{
		if (!m_bUpgrading)
		{
			return;
		}
		if (!free)
		{
			int skulls = 0;
			if (!(TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo()))
			{
				skulls = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME_BUILDING, GetConstructionTimeLeft().TotalSeconds);
			}
			if (skulls > 0)
			{
				if (GameManager.Instance.GetSkullAmount() < skulls)
				{
					GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - GameManager.Instance.GetSkullAmount());
					return;
				}
				GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - skulls);
				EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, skulls, "Building instant finish"));
			}
		}
		FinishUpgrade(true);
		PlayInstaFinishParticles();
	}

	/// <summary>
	/// Ends the build: the building goes up one level with the stats of that level; the player's
	/// profile takes the new level of the mansion or lighthouse.
	/// </summary>
	private void FinishUpgrade(bool instant)
	{
		m_bUpgrading = false;
		m_bConstructing = false;
		ConstructionReady = NetworkManager.GetCurrentUTCTime();
		RemoveScaffolds();
		level++;
		BuildingLevel levelData = (BuildingManager.Instance != null) ? BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, level) : null;
		if (levelData != null)
		{
			maxHitpoints = levelData.hitpoints;
			Hitpoints = maxHitpoints;
			if (data != null)
			{
				data.GoldStorageSpace = levelData.storage1;
				data.RumStorageSpace = levelData.storage2;
				if (levelData.itemStorageAmount > 0)
				{
					data.ItemStorageSpace = levelData.itemStorageAmount;
				}
				data.Range = levelData.range;
				data.FireRate = levelData.attackspeed;
				data.DamageFalloff = levelData.damageFalloff;
				data.RangeFalloff = levelData.rangeFalloff;
				data.SetDamage(levelData.damage);
			}
		}
		SwitchModel(level);
		if (ConstructionFinishedEffect != null && !instant)
		{
			GameObject effect = Instantiate(ConstructionFinishedEffect, cachedTransform.position, Quaternion.identity) as GameObject;
			if (effect != null)
			{
				Destroy(effect, 3f);
			}
		}
		UpdateData(true, false);

		BuildingManager manager = BuildingManager.Instance;
		if (manager != null)
		{
			manager.InvalidateConstructionCount();
			manager.InvalidateStorages();
			manager.UpdateCarpenterAsleep(-1);
			if (buildingType == eBuildingType.MANSION)
			{
				manager.InvalidateMansionLevel();
				GameManager.Instance.SetMansionLevel(level);
			}
			else if (buildingType == eBuildingType.LIGHTHOUSE)
			{
				GameManager.Instance.SetLighthouseLevel(level);
			}
			else if (buildingType == eBuildingType.CARPENTER)
			{
				manager.InvalidateCarpenterLevel();
			}
		}
		if (onUpgradeFinished != null)
		{
			onUpgradeFinished(this);
		}
		if (BuildingManager.onBuildingUpgraded != null)
		{
			BuildingManager.onBuildingUpgraded(this);
		}
		if (BuildingManager.onBuildingFinished != null)
		{
			BuildingManager.onBuildingFinished(this);
		}
	}

	/// <summary>
	/// Stops the running build and gives back half its price. A building still being built for
	/// the first time is removed.
	/// </summary>
	public void CancelUpgrade()
	{
		if (!m_bUpgrading)
		{
			return;
		}
		PriceData price = GetUpgradePriceToLevel(level + 1);
		if (price != null)
		{
			price.Refund(0.5f, false);
		}
		m_bUpgrading = false;
		m_bConstructing = false;
		RemoveScaffolds();
		if (level > 0)
		{
			UpdateData(true, false);
		}
		if (BuildingManager.Instance != null)
		{
			BuildingManager.Instance.InvalidateConstructionCount();
			BuildingManager.Instance.UpdateCarpenterAsleep(-1);
			if (level <= 0)
			{
				BuildingManager.Instance.DestroyBuilding(this, false);
			}
		}
	}

	public virtual void PlayInstaFinishParticles()
	{
		UnityEngine.Object prefab = ResourceManager.Load("Particles/BuildingUpgradeFinishedParticle");
		if (prefab == null)
		{
			return;
		}
		GameObject particle = Instantiate(prefab, cachedTransform.position, Quaternion.identity) as GameObject;
		if (particle != null)
		{
			Destroy(particle, 3f);
		}
	}

	#endregion

	#region Bars

	public void SetConstructionBarVisible(bool visible)
	{
		constructionBarVisible = visible;
	}

	public void SetTrainingBarVisible(bool visible)
	{
		trainingBarVisible = visible;
	}

	public void SetRaidMissionBarVisible(bool visible)
	{
		raidMissionBarVisible = visible;
	}

	/// <summary>
	/// Shows, over the player's own buildings, a bar for the running build, unit training and
	/// raid mission, each with the time left.
	/// </summary>
	private void UpdateBars()
	{
		bool own = !enemyBuilding && !friendBuilding && !Destroyed && GameManager.Instance != null && GameManager.Instance.IsInPlayerStronghold();

		bool showConstruction = own && m_bUpgrading && constructionBarVisible;
		if (showConstruction)
		{
			TimeSpan left = GetConstructionTimeLeft();
			float progress = (BuildingTime > 0f) ? 1f - (float)left.TotalSeconds / BuildingTime : 1f;
			ShowBar(ref constructionBar, ref constructionBarScript, true, progress, left);
		}
		else
		{
			RemoveBar(ref constructionBar, ref constructionBarScript);
		}

		bool showTraining = own && !m_bUpgrading && trainingBarVisible && data != null && data.IsTraining();
		if (showTraining)
		{
			TimeSpan total = data.GetTotalQueueTime();
			TimeSpan left = data.GetTotalQueueTimeLeft(false);
			float progress = (total.TotalSeconds > 0) ? 1f - (float)(left.TotalSeconds / total.TotalSeconds) : 1f;
			ShowBar(ref trainingBar, ref trainingBarScript, false, progress, left);
		}
		else
		{
			RemoveBar(ref trainingBar, ref trainingBarScript);
		}

		bool showRaid = own && !m_bUpgrading && raidMissionBarVisible && data != null && data.ActiveRaidMission != null && data.ActiveRaidMission.data != null;
		if (showRaid)
		{
			TimeSpan left = data.GetRaidTimeLeft();
			TimeSpan total = data.GetRaidTimeTotal(data.ActiveRaidMission.data.Duration);
			float progress = (total.TotalSeconds > 0) ? 1f - (float)(left.TotalSeconds / total.TotalSeconds) : 1f;
			ShowBar(ref raidMissionBar, ref raidMissionBarScript, false, progress, left);
		}
		else
		{
			RemoveBar(ref raidMissionBar, ref raidMissionBarScript);
		}
	}

	private void ShowBar(ref UIPanel bar, ref ConstructionBar barScript, bool construction, float progress, TimeSpan left)
	{
		if (bar == null)
		{
			if (GUIManager.Instance == null)
			{
				return;
			}
			bar = construction ? GUIManager.Instance.AddConstructionBar() : GUIManager.Instance.AddTrainingBar();
			if (bar == null)
			{
				return;
			}
			barScript = bar.GetComponent<ConstructionBar>();
			ConstructionBarFinish finish = bar.GetComponentInChildren<ConstructionBarFinish>();
			if (finish != null)
			{
				finish._building = this;
			}
		}
		if (barScript != null)
		{
			string label = ToolKit.GetTimeAsString(left);
			barScript.UpdateBar(progress, ref label);
		}
		Vector3 screen = ToolKit.GetPositionOnScreen(cachedTransform.position + Vector3.up * barHeight);
		bar.cachedTransform.localPosition = new Vector3(screen.x, screen.y, 0f);
	}

	private void RemoveBar(ref UIPanel bar, ref ConstructionBar barScript)
	{
		if (bar != null)
		{
			Destroy(bar.gameObject);
		}
		bar = null;
		barScript = null;
	}

	#endregion

	#region Touch and menus

	/// <summary>
	/// A press on a building being moved grabs it for dragging; on any other building it begins a
	/// tap that opens the menu on release.
	/// </summary>
	public virtual void OnPress()
	{
		if (BuildingManager.Instance == null)
		{
			return;
		}
		if (BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			BuildingManager.Instance.isBuildingHeld = true;
			pressed = false;
			return;
		}
		pressed = true;
		pressedScreenPosition = Input.mousePosition;
	}

	/// <summary>
	/// Lets go of a dragged building, or finishes a tap: the radial menu of the player's own
	/// building opens, unless the camera was dragged or something else is on screen.
	/// </summary>
	public virtual void OnRelease()
	{
		if (BuildingManager.Instance == null)
		{
			return;
		}
		if (BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			BuildingManager.Instance.isBuildingHeld = false;
			CheckPlacement();
			return;
		}
		if (!pressed)
		{
			return;
		}
		pressed = false;
		if (BuildingManager.Instance.IsBuildingBeingMoved())
		{
			return;
		}
		if (RtsCamera.instance != null && RtsCamera.instance.moving)
		{
			return;
		}
		if ((Input.mousePosition - pressedScreenPosition).sqrMagnitude > 400f)
		{
			return;
		}
		OpenRadialMenu();
	}

	internal void OpenRadialMenu()
	{
		if (Destroyed || enemyBuilding || friendBuilding || GUIManager.Instance == null)
		{
			return;
		}
		if (GameManager.Instance == null || !GameManager.Instance.IsInPlayerStronghold())
		{
			return;
		}
		if (GUIManager.Instance.AnyInGameWindowVisible)
		{
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU)
			{
				return;
			}
			GUIManager.Instance.CloseRadialMenu();
		}
		UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.RADIAL_MENU, true);
		if (panel == null)
		{
			return;
		}
		RadialMenu menu = panel.GetComponent<RadialMenu>();
		if (menu == null)
		{
			return;
		}
		BuildingManager.Instance.activeBuilding = cachedGameObject;
		radialMenuOpen = true;
		SetConstructionBarVisible(false);
		SetTrainingBarVisible(false);
		SetRaidMissionBarVisible(false);
		menu.Init(this);
	}

	/// <summary>
	/// Called by the radial menu when it closes.
	/// </summary>
	public void CloseRadialMenu()
	{
		radialMenuOpen = false;
		pressed = false;
	}

	/// <summary>
	/// Opens the building's window for the active building with its tabs set up, on the given tab
	/// (1 to 3; -1 keeps the default tab).
	/// </summary>
	public virtual BuildingPanel OpenBuildingPanel(int index = -1)
	{
		if (GUIManager.Instance == null)
		{
			return null;
		}
		if (BuildingManager.Instance != null)
		{
			BuildingManager.Instance.activeBuilding = cachedGameObject;
		}
		UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.BUILDING_INFO_WINDOW, true);
		if (panel == null)
		{
			return null;
		}
		BuildingPanel buildingPanel = panel.GetComponent<BuildingPanel>();
		if (buildingPanel == null)
		{
			return null;
		}
		buildingPanel.ParentBuilding = this;
		buildingPanel.Init(index);
		return buildingPanel;
	}

	#endregion

	#region Combat

	/// <summary>
	/// Every standing building can be attacked; buildings that are never targets say no whatever
	/// the caller forces.
	/// </summary>
	public virtual bool Attackable(bool forceAttackAllBuildings = false)
	{
		return !Destroyed && Hitpoints > 0;
	}

	public virtual bool IsDefensiveTrap()
	{
		return false;
	}

	/// <summary>
	/// The reach of the building's level (towers and traps); 0 for buildings without one.
	/// </summary>
	public virtual float GetRange()
	{
		BuildingLevel levelData = (BuildingManager.Instance != null) ? BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, level) : null;
		return (levelData != null) ? levelData.range : 0f;
	}

	/// <summary>
	/// Raises maximum and current hit points by percent (500 makes them six times as high).
	/// </summary>
	public void IncreaseAllDefensesPercentage(int percent)
	{
		maxHitpoints += maxHitpoints * percent / 100;
		Hitpoints += Hitpoints * percent / 100;
	}

	/// <summary>
	/// Takes damage in a raid. The loot of the building goes to the raid in step with the hit
	/// points lost; at zero the building is destroyed.
	/// </summary>
	public virtual void Takehit(int dmg, GameObject attacker = null, eWeaponTypes weapon = eWeaponTypes.NONE, bool isUsingSpecialPower = false)
	{
		if (Destroyed || Hitpoints <= 0 || dmg <= 0)
		{
			return;
		}
		if (ReplayManager.Instance != null && ReplayManager.Instance.IsRecording())
		{
			ReplayManager.Instance.RecordEvent(new TakeHitBuildingEvent(cachedGameObject, dmg, weapon));
		}

		Hitpoints = Mathf.Max(0, Hitpoints - dmg);
		LootByDamage();
		UpdateMergedColors();

		if (m_BuildingFires != null && m_BuildingFires.activeFires == 0 && Hitpoints > 0 && Hitpoints <= maxHitpoints / 2)
		{
			m_BuildingFires.StartFires(false);
		}

		if (Hitpoints <= 0)
		{
			DestroyedInRaid();
		}
	}

	private void LootByDamage()
	{
		if (RaidManager.Instance == null || maxHitpoints <= 0)
		{
			return;
		}
		float lost = 1f - (float)Hitpoints / maxHitpoints;
		int gold = Mathf.FloorToInt(RaidableGold * lost) - goldLooted;
		if (gold > 0)
		{
			goldLooted += gold;
			RaidManager.Instance.IncreaseGoldCount(gold);
		}
		int rum = Mathf.FloorToInt(RaidableRum * lost) - rumLooted;
		if (rum > 0)
		{
			rumLooted += rum;
			RaidManager.Instance.IncreaseRumCount(rum);
		}
	}

	private void DestroyedInRaid()
	{
		Destroyed = true;
		if (RaidManager.Instance != null)
		{
			if (RaidableGold > goldLooted)
			{
				RaidManager.Instance.IncreaseGoldCount(RaidableGold - goldLooted);
				goldLooted = RaidableGold;
			}
			if (RaidableRum > rumLooted)
			{
				RaidManager.Instance.IncreaseRumCount(RaidableRum - rumLooted);
				rumLooted = RaidableRum;
			}
			if (RaidManager.Instance.AffectsRaidPercentage(this))
			{
				RaidManager.Instance.IncDestroyedBuildings(this);
			}
		}
		if (m_BuildingFires != null)
		{
			m_BuildingFires.StopFires();
		}
		UnityEngine.Object explosion = ResourceManager.Load("Particles/Explosions/Explosion03_Prefab");
		if (explosion != null)
		{
			GameObject effect = Instantiate(explosion, cachedTransform.position, Quaternion.identity) as GameObject;
			if (effect != null)
			{
				Destroy(effect, 3f);
			}
		}
		if (levelModel != null)
		{
			levelModel.SetActive(false);
		}
		// The guns of a destroyed tower fall silent.
		foreach (BaseTower gun in GetComponentsInChildren<BaseTower>())
		{
			gun.StopAllCoroutines();
			gun.enabled = false;
		}
		if (cachedCollider != null)
		{
			cachedCollider.enabled = false;
		}
		RemoveScaffolds();
		UpdateCostOverride();
		if (BuildingManager.onBuildingDestroyed != null)
		{
			BuildingManager.onBuildingDestroyed(this);
		}
	}

	#endregion

	#region Units

	public virtual bool CanUpgradeCards()
	{
		return false;
	}

	public virtual bool CanHealCards()
	{
		return false;
	}

	public virtual void UnitSpawned(UnitTypes unit)
	{
	}

	public virtual void UnitSpawned(Dictionary<UnitTypes, int> unitCounts)
	{
	}

	public virtual void CreatedUnit(UnitTypes unit)
	{
	}

	public virtual void CreatedUnit(Dictionary<UnitTypes, int> units)
	{
	}

	/// <summary>
	/// Moves finished units of the training queue into the army and starts the next one.
	/// </summary>
	protected void CheckUnitQueuePool()
	{
		if (data == null || !data.HasTrainingQueue() || enemyBuilding || friendBuilding)
		{
			return;
		}
		bool changed = false;
		eCardName cardName;
		while (data.GetUnitQueueCount() > 0 && data.GetCurrentQueueTimeLeft() <= TimeSpan.Zero)
		{
			if (!data.DeQueueUnit(out cardName))
			{
				break;
			}
			changed = true;
		}
		if (changed)
		{
			UpdateData(true, false);
		}
	}

	#endregion

	#region Storage and production

	public virtual string GetValueString()
	{
		return string.Empty;
	}

	public virtual float GetValueMin()
	{
		return 0f;
	}

	public virtual float GetValueMax()
	{
		return 0f;
	}

	public virtual float GetValueCurrent()
	{
		return 0f;
	}

	public virtual bool HasGoldStorageSpace()
	{
		return false;
	}

	public virtual int GetGoldStorageMaxSpace()
	{
		return 0;
	}

	public virtual int GetGoldStorageSpaceLeft()
	{
		return GetGoldStorageMaxSpace() - GetGoldAmountInStorage();
	}

	public virtual int GetGoldAmountInStorage()
	{
		return 0;
	}

	public virtual bool HasRumStorageSpace()
	{
		return false;
	}

	public virtual int GetRumStorageMaxSpace()
	{
		return 0;
	}

	public virtual int GetRumStorageSpaceLeft()
	{
		return GetRumStorageMaxSpace() - GetRumAmountInStorage();
	}

	public virtual int GetRumAmountInStorage()
	{
		return 0;
	}

	/// <summary>
	/// Buildings whose level produces a resource that is not rum produce gold.
	/// </summary>
	public virtual bool HasGoldProduction()
	{
		return BuildingManager.Instance != null && !HasRumProduction() && BuildingManager.Instance.GetResourceProductionSpeed(buildingType, level) > 0f;
	}

	public virtual bool HasRumProduction()
	{
		return false;
	}

	public virtual bool HasInternalGoldStorageSpace()
	{
		return HasGoldProduction();
	}

	public virtual bool HasInternalRumStorageSpace()
	{
		return false;
	}

	/// <summary>
	/// Whether the player can take the produced resource: a collection is possible once there is
	/// a whole unit and the building is neither moved nor upgraded.
	/// </summary>
	protected bool CanCollect()
	{
		if (data == null || m_bUpgrading || enemyBuilding || friendBuilding)
		{
			return false;
		}
		if (BuildingManager.Instance != null && BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			return false;
		}
		return data.ItemAmount >= 1f;
	}

	/// <summary>
	/// Takes the whole units produced and returns them; the building then holds only the
	/// fraction left.
	/// </summary>
	public virtual int RequestCollect()
	{
		if (data == null)
		{
			return 0;
		}
		int amount = Mathf.FloorToInt(data.ItemAmount);
		if (amount <= 0)
		{
			return 0;
		}
		data.ItemAmount -= amount;
		data.ItemCollectedTime = NetworkManager.GetCurrentUTCTime();
		return amount;
	}

	#endregion
}
