/*
 * Chooses and stores the game's graphics settings, and swaps its UI atlases for loaded copies at
 * startup. Awake keeps one instance and restores the quality level, frame rate, UI size, shadow
 * flag and shader LOD from PlayerPrefs; when they were never saved, it picks them from the Android
 * API level. It then points each scene atlas at a prefab from Resources and starts a coroutine
 * that streams the atlas images from StreamingAssets. Each public setter saves a SafeMode flag as
 * 1 before its change and 0 after it, so a change cut short is seen at the next start and minimum
 * settings are applied. The static texture cache and loadingCounter tie the loading coroutines
 * together.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Diagnostics = System.Diagnostics;


public class QualitySetter : MonoBehaviour
{

/// <summary>
/// Stored as its int value under the "DeviceSize" key: SMALL is 0, MEDIUM is 1 and BIG is 2, and
/// LowerUISize and IncreaseUISize step within that range.
/// </summary>
public enum DeviceScreenSize
{
	SMALL,
	MEDIUM,
	BIG,
}

	/// <summary>
	/// These ints are quality-level indices passed to QualitySettings.SetQualityLevel.
	/// GetQualityForTargetDevice returns this one.
	/// </summary>
	public static readonly int potato = 1;

	public static readonly int iPhone5 = 3;
	/// <summary>
	/// This value is also the upper clamp, 5, for IncreaseQuality and SetQuality.
	/// </summary>
	public static readonly int iPadAir = 5;

	public static readonly int iPhone4 = 0;
	public static readonly int iPhone4S = 1;
	public static readonly int iPad2 = 1;
	public static readonly int iPad3 = 2;
	public static readonly int iPhone5C = 3;

	public static readonly int iPad4 = 4;
	public static readonly int iPhone5S = 5;

	/// <summary>
	/// These are the two values Shader.globalMaximumLOD is set to. Loaded values below the lowest
	/// are raised to it.
	/// </summary>
	public static readonly int ShaderLODHighest	= 1000;
	public static readonly int ShaderLODLowest	= 100;

	/// <summary>
	/// The default stays at 1000 on a first run that takes the switch's default case or case 14,
	/// since those cases leave it unchanged.
	/// </summary>
	int mShaderLOD = ShaderLODHighest;
	DeviceScreenSize mUISize = DeviceScreenSize.BIG;

public UIAtlas MainGUIReferenceAtlas;
public UIAtlas MiscReferenceAtlas;
public UIAtlas BuildingsReferenceAtlas;
public UIAtlas UnitsReferenceAtlas;
public UIAtlas MarketReferenceAtlas;
public UIAtlas CardGameReferenceAtlas;
public UIAtlas UITexturesAtlas;
public UIAtlas RenderAtlas;

	/// <summary>
	/// While this is false, every Get...ResourcePath method returns its HD prefab path.
	/// </summary>
	private bool useTier2 = false;

	Dictionary<UIAtlas, UIAtlas> atlasesToReplace = new Dictionary<UIAtlas, UIAtlas>();
	List<GameObject> atlasGOs = new List<GameObject>();

	public bool DynamicShadows = false;

	/// <summary>
	/// NonSerialized keeps the inspector from replacing these six names, one for each quality index
	/// from 0 to 5.
	/// </summary>
	[NonSerialized] public string[] SettingsName = {"LOWEST", "LOW", "NORMAL", "HIGH", "VERYHIGH", "EXTREME"};

	static private QualitySetter mInstance = null;

	/// <summary>
	/// The cache is static and so outlives any single instance. A key that maps to null marks a
	/// file that failed to load, and mask waits treat that key as finished.
	/// </summary>
	static Dictionary<string, Texture2D> texturesCache = new Dictionary<string, Texture2D>(StringComparer.Ordinal);


    public bool AtlasesLoaded;
    /// <summary>
    /// Counts AtlasLoading runs that have started but not finished. LoadResources waits until it
    /// falls back to 0 before it sets AtlasLoaded.
    /// </summary>
    int loadingCounter = 0;

	public static QualitySetter Instance
	{
		get
		{
			return mInstance;
		}
	}

	/// <summary>
	/// Reports the shadow toggle. It runs no check of the graphics device.
	/// </summary>
	public bool MetalSupported { get { return DynamicShadows; } }

	static int GetAndroidVersion()
	{
		// Reads android.os.Build.VERSION.SDK_INT through JNI. SetQualityByDeviceModel switches on
		// the result.
		IntPtr clazz = AndroidJNI.FindClass("android/os/Build$VERSION");
		IntPtr fieldId = AndroidJNI.GetStaticFieldID(clazz, "SDK_INT", "I");
		int apiLevel = AndroidJNI.GetStaticIntField(clazz, fieldId);
		return apiLevel;
	}

    #region QualityLevel setter / getter

	public void LowerQuality()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// Stepping down from level 0 gives Math.Max(-1, 0) = 0, so the level stays at 0.
		QualitySettings.SetQualityLevel(Math.Max(QualitySettings.GetQualityLevel() - 1, 0));
		SaveQualityLevel();
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public void IncreaseQuality()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		QualitySettings.SetQualityLevel(Math.Min(QualitySettings.GetQualityLevel() + 1, iPadAir));
		SaveQualityLevel();
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public void SetQuality( int level )
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// For example, SetQuality(9) gives 5 and SetQuality(-2) gives 0.
		int newQuality = Mathf.Clamp(level, 0, iPadAir);
		QualitySettings.SetQualityLevel(newQuality);
		SaveQualityLevel();
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public void ToggleShaderQuality()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// This flips between the two values: 1000 is not below 1000, so it becomes 100, and 100
		// becomes 1000.
		mShaderLOD = (mShaderLOD < ShaderLODHighest) ? ShaderLODHighest : ShaderLODLowest;
		SetShaderLOD(mShaderLOD);
		SaveQualityLevel();
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public int GetShaderQuality()
	{
		return mShaderLOD;
	}

	public bool ToggleDynamicShadows()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		DynamicShadows = !DynamicShadows;
		SaveQualityLevel();
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
		return DynamicShadows;
	}

	public void LowerUISize()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// Stops at SMALL: (int)SMALL - 1 = -1, and Math.Max brings that back to 0.
		mUISize = (DeviceScreenSize)Math.Max(((int)mUISize) - 1, (int)DeviceScreenSize.SMALL);
		SaveQualityLevel();
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public void IncreaseUISize()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		mUISize = (DeviceScreenSize)Math.Min(((int)mUISize) + 1, (int)DeviceScreenSize.BIG);
		SaveQualityLevel();
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public void SetUISize(DeviceScreenSize uiSize) 
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		mUISize = uiSize;
		SaveQualityLevel();
		PlayerPrefs.SetInt("SafeMode", 0);
		PlayerPrefs.Save();
	}

	public bool TogglePowerConsumption()
	{
		PlayerPrefs.SetInt("SafeMode", 1);
		PlayerPrefs.Save();
		// A rate of 30 becomes -1, the platform default, and the method returns false. Any other
		// rate, such as 60 or -1, becomes 30 and the method returns true.
		if(Application.targetFrameRate == 30)
		{
			Application.targetFrameRate = -1;
			SaveQualityLevel();
			PlayerPrefs.SetInt("SafeMode", 0);
			PlayerPrefs.Save();
			return false;
		}
		else
		{
			Application.targetFrameRate = 30;
			SaveQualityLevel();
			PlayerPrefs.SetInt("SafeMode", 0);
			PlayerPrefs.Save();
			return true;
		}
	}

	#endregion

	void OnDestroy()
	{
		// A duplicate destroyed in Awake never becomes mInstance, so its teardown leaves the live
		// instance and its atlases alone.
		if (mInstance == this)
		{
			foreach (var atlasReplacePair in atlasesToReplace)
			{
				// The Unity object bool test skips atlases that were already destroyed.
				if (atlasReplacePair.Key)
				{
					atlasReplacePair.Key.replacement = atlasReplacePair.Value;
				}
			}
			atlasesToReplace.Clear();

			foreach (var atlasGO in atlasGOs)
			{
				Destroy(atlasGO);
			}
			atlasGOs.Clear();

			mInstance = null;
		}
	}

	void Awake()
    {
		// A second copy removes its own GameObject and returns before it can touch settings or
		// atlases.
		if (mInstance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		mInstance = this;
		ToolKit.DontDestroyOnLoad(this.gameObject);

		// Tow lines of code added for Samsung Exynos optimisation
		object[] heapBlocks = new object[1024];
		for(int i = 0; i < 1024; i++) heapBlocks[i] = new byte[1024];
		heapBlocks = null;

		// Settings are applied before the atlases load, so the chosen quality is in effect while
		// the images stream in.
		SetQualityByDeviceModel();

		LoadAtlases();
    }

	
	#region Load atlases & data

	private void SetQualityByDeviceModel()
	{
		// Stored settings win. The API-based choice below runs only when LoadQualityLevel finds
		// the four required keys missing.
		if (LoadQualityLevel()) return;

		int runFrameRate = 30;
		int deviceAPI = GetAndroidVersion();

		UnityEngine.Debug.Log("Android API: " + deviceAPI);
		
		switch(deviceAPI)
		{
			case 14:
				// Desire HD
				QualitySettings.SetQualityLevel(iPhone4);
				break;

			case 15:
				// Desire 20% slower than iPhone 4
				// Galaxy S WiFi 4.2
				QualitySettings.SetQualityLevel(iPhone4S);
				mShaderLOD = ShaderLODHighest;
				break;
				
			case 16:
			case 17:
				// Desire Z
				// Nexus One
				// Nexus 7
				QualitySettings.SetQualityLevel(iPad2);
				mShaderLOD = ShaderLODHighest;
				break;
				
			case 18:
				// Galaxy Tab 10.1 (iPad 2)
				QualitySettings.SetQualityLevel(iPad3);
				mShaderLOD = ShaderLODHighest;
				break;
				

			case 19:
				// Galaxy Note 2
				// Galaxy Note 3
				// Xiaomi Mi2S
				// Sony experia (Z1) (iPhone 5)
				// Nexus 5 (New iPad)
				// Galaxy Note 3 (iPhone 5)
				// Samsung Galaxy S Pro B7510 (Brasil) (iPhone 4 )
				// Samsung Galaxy S4 SPH-L720() (iPhone 5)
					QualitySettings.SetQualityLevel(iPhone5);
				mShaderLOD = ShaderLODHighest;
				break;
				
			case 20:
				// Galaxy Tab 7.0 (iPhone 5C)
				// Galaxy S4 (iPhone 5S)
					QualitySettings.SetQualityLevel(iPhone5C);
				mShaderLOD = ShaderLODHighest;
				break;

			// Only this case raises the frame rate to 60. Every other API level, including 13 or
			// 22 and above in the default case, runs at 30.
			case 21:
				// Galaxy HTC ONE
				// Galaxy S5
				// Nexus 9
				// iPad Air
				runFrameRate = 60;
				QualitySettings.SetQualityLevel(iPadAir);
				mShaderLOD = ShaderLODHighest;
				break;

			default:
				// Galaxy tab 7.0 (iPhone 4)
				QualitySettings.SetQualityLevel(iPhone4);
				runFrameRate = 30;
				break;
		}
		
		Application.targetFrameRate = runFrameRate;
		// Saving here makes the next start take the LoadQualityLevel path instead of checking the
		// API level again.
		SaveQualityLevel();
	}

	private void LoadAtlases()
	{
		LoadAtlas(GetUITexturesResourcePath(), UITexturesAtlas);
		LoadAtlas(GetRenderResourcePath(), RenderAtlas);
		LoadAtlas(GetGUIResourcePath(), MainGUIReferenceAtlas);
		LoadAtlas(GetMiscResourcePath(), MiscReferenceAtlas);
		LoadAtlas(GetBuildingsResourcePath(), BuildingsReferenceAtlas);
		LoadAtlas(GetMarketResourcePath(), MarketReferenceAtlas);
		LoadAtlas(GetCardGameResourcePath(), CardGameReferenceAtlas);
		LoadAtlas(GetUnitsResourcePath(), UnitsReferenceAtlas);
		
		// The atlases are the scene's; without them there are no atlas textures to load.
		if (UITexturesAtlas)
			StartCoroutine(LoadResources());
	}

	/// <summary>
	/// A null atlas field is skipped. If the prefab fails to load, the error is logged and the
	/// atlas keeps its current replacement.
	/// </summary>
	private void LoadAtlas(string path, UIAtlas atlasToReplace)
	{
		if (atlasToReplace != null)
		{
			GameObject atlasGO = Resources.Load(path, typeof(GameObject)) as GameObject;
			if (atlasGO == null)
			{
				Debug.LogError("Couldn't load " + path);
				return;
			}

			atlasToReplace.replacement = atlasGO.GetComponent<UIAtlas>();
		}
	}

	IEnumerator LoadResources()
	{
		AtlasesLoaded = false;

		// Memory is freed before the large images load and again after the first group of loads.
		UnityEngine.Resources.UnloadUnusedAssets();
		GC.Collect();
		Diagnostics.Stopwatch timer = Diagnostics.Stopwatch.StartNew();
		
		//UITextures module
		StartCoroutine(AtlasLoading("Alpha_2k_02.png", null, null));
		StartCoroutine(AtlasLoading("UITexturesHD.jpg", UITexturesAtlas.replacement, "Alpha_2k_02.png"));
		yield return UnityEngine.Resources.UnloadUnusedAssets();
		
		GC.Collect();
		yield return null;
		yield return null;

		if (LoadingScreen.instance)
			LoadingScreen.instance.Begin("LoadUIAtlases");
		
		timer.Reset();
		timer.Start();

		//Render module
		StartCoroutine(AtlasLoading("RenderAtlasHD.jpg", RenderAtlas.replacement, "Alpha_2k_02.png"));
		//MainGUI module
		StartCoroutine(AtlasLoading("Alpha_2k_01.png", null, null));
		StartCoroutine(AtlasLoading("Alpha_1k_01.png", null, null));
		StartCoroutine(AtlasLoading("GUIAtlasNewHD.jpg", MainGUIReferenceAtlas.replacement, "Alpha_2k_01.png"));
		StartCoroutine(AtlasLoading("MiscAtlasHD.jpg", MiscReferenceAtlas.replacement, "Alpha_2k_01.png"));
		StartCoroutine(AtlasLoading("UnitsHD.jpg", UnitsReferenceAtlas.replacement, "Alpha_2k_01.png"));
		StartCoroutine(AtlasLoading("BuildingsHD.jpg", BuildingsReferenceAtlas.replacement, "Alpha_1k_01.png"));
		StartCoroutine(AtlasLoading("CardGameAtlasHD.jpg", CardGameReferenceAtlas.replacement, "Alpha_1k_01.png"));
		StartCoroutine(AtlasLoading("MarketHD.jpg", MarketReferenceAtlas.replacement, "Alpha_1k_01.png"));
		
		if (LoadingScreen.instance)
			LoadingScreen.instance.Finish("LoadUIAtlases");
		
		// The mask waits can hold some loads open across frames, so this loop waits for all of
		// them before the final cleanup and before AtlasesLoaded becomes true.
		while(loadingCounter > 0)
		{
			yield return null;
		}
		yield return UnityEngine.Resources.UnloadUnusedAssets();
		
		GC.Collect();
		AtlasesLoaded = true;
	}
	
	/// <summary>
	/// Loads one image from StreamingAssets and, if an atlas is given, points that atlas's material
	/// at it. Files already in the static cache (a failed one as null) are skipped without touching
	/// loadingCounter, so each file is loaded only once per process.
	/// </summary>
	IEnumerator AtlasLoading(string file, UIAtlas textureToReplace, string mask)
	{
		if (texturesCache.ContainsKey(file))
		{
			yield break;
		}

		loadingCounter++;

		string url = System.IO.Path.Combine(Application.streamingAssetsPath, file);
		if (!url.Contains("://"))
		{
			url = "file://" + url;
		}
		var useAlphaMask = false;
		var textureWWW = new WWW(url);

		while (!textureWWW.isDone)
		{ }
		
		if (string.IsNullOrEmpty(textureWWW.error))
		{
			// The texture is cached before any mask wait, so other loads that use this file as
			// their mask can find it.
			var texture = textureWWW.textureNonReadable;
			if (texture)
			{
				texturesCache.Add(file, texture);
                if (textureToReplace)
				{
					// material
					//NOTE Material is not proectly disposed since its stored in temporary collection
					var spriteMaterial = new Material(textureToReplace.spriteMaterial);
					spriteMaterial.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
					spriteMaterial.SetTexture("_MainTex", texture);
					if (!spriteMaterial.shader.name.Contains("Alpha Masked"))
					{
					    spriteMaterial.shader = Shader.Find(spriteMaterial.shader.name + " Alpha Masked");
					}
					textureToReplace.spriteMaterial = spriteMaterial;
					
					// mask
					if (!string.IsNullOrEmpty(mask))
					{
						// A white mask goes in first, so the atlas draws unmasked for the frames
						// spent waiting for the real mask.
						spriteMaterial.SetTexture("_MaskTex", Texture2D.whiteTexture);
						Texture2D alphaTexture;
						while (!texturesCache.TryGetValue(mask, out alphaTexture)) yield return null;
						if (alphaTexture == null) Debug.LogError("Alpha texture is null " + mask);
						spriteMaterial.SetTexture("_MaskTex", alphaTexture);
					}
					
					// scale
					if(useAlphaMask) textureToReplace.scale = 2.0f;
				}
			}
			else
			{
				Debug.LogError("Texture failed to load " + url);
			}
		}
		else
		{
			Debug.LogError(textureWWW.error);
		}
		// A file that failed is cached as null, so loads waiting for it as their mask go on.
		if (!texturesCache.ContainsKey(file)) texturesCache.Add(file, null);
		
        textureWWW.Dispose();
		loadingCounter--;
	}

	private string GetCardGameResourcePath()
	{
		return (useTier2) ? "Atlas/CardGameAtlasSD" : "Atlas/CardGameAtlasHD";
	}

	private string GetMarketResourcePath()
	{
		return useTier2 ? "Atlas/MarketSD" : "Atlas/MarketHD";
	}
	
	private string GetUnitsResourcePath()
	{
		return useTier2 ? "Atlas/UnitsSD" : "Atlas/UnitsHD";
	}

	private string GetBuildingsResourcePath()
	{
		return useTier2 ? "Atlas/BuildingsSD" : "Atlas/BuildingsHD";
	}
	
	private string GetGUIResourcePath()
	{
		return useTier2 ? "Atlas/GUIAtlasNewSD" : "Atlas/GUIAtlasNewHD";
	}
	
	private string GetMiscResourcePath()
	{
		return useTier2 ? "Atlas/MiscAtlasSD" : "Atlas/MiscAtlasHD";
	}

	private string GetUITexturesResourcePath()
	{
		return "Atlas/UITexturesHD";
	}

	private string GetRenderResourcePath()
	{
		return "Atlas/RenderAtlasHD";
	}

	#endregion

	#region Setters

	private void SetShaderLOD(int shaderLOD)
	{
		if (shaderLOD == -1)
		{
			// This runs only for -1. Every call in this class passes mShaderLOD.
			shaderLOD = QualitySettings.GetQualityLevel() >= ShaderLODHighest ? ShaderLODHighest : ShaderLODLowest;
		}

		Shader.globalMaximumLOD = shaderLOD;
	}

	#endregion

	#region Getters

	public int GetQualityLevel()
	{
		return QualitySettings.GetQualityLevel();
	}

	public int GetQualityForTargetDevice()
	{
		// Always returns 1, whatever the device.
		return QualitySetter.potato;
	}

	public DeviceScreenSize GetDeviceScreenSize()
	{
		return mUISize;
	}

	/// <summary>
	/// Returns -1 on every call.
	/// </summary>
	public int GetiOSVersion()
	{
		int ret = -1;
		try {
			ret = -1;
		}
		catch {}
		return ret;
	}

	#endregion

	#region Save & Load QualityLevel

	/// <summary>
	/// A -1 argument means "use the current value". Because of that, an explicit rate of -1 cannot
	/// be told apart from "current", although a current targetFrameRate of -1 is stored as -1. The
	/// shadow flag and shader LOD always come from the fields.
	/// </summary>
	public void SaveQualityLevel(int quality = -1, int rate = -1, int size = -1)
	{	
		if (quality == -1) quality = QualitySettings.GetQualityLevel();
		if (rate == -1) rate = Application.targetFrameRate;
		if (size == -1) size = (int)mUISize;
		
		PlayerPrefs.SetInt("QualityLevel", quality);
		PlayerPrefs.SetInt("TargetFrameRate", rate);
		PlayerPrefs.SetInt("DeviceSize", size);
		PlayerPrefs.SetInt("DynamicShadows", Convert.ToInt32(DynamicShadows));
		PlayerPrefs.SetInt("ShaderQuality", mShaderLOD);
		PlayerPrefs.Save();
	}

	public bool LoadQualityLevel()
	{
		// SafeMode still being 1 means the last change or load never reached its reset. The
		// minimum settings are applied and saved here, so the reload below keeps them.
		if(PlayerPrefs.HasKey("SafeMode") && PlayerPrefs.GetInt("SafeMode") == 1)
		{	
			QualitySettings.SetQualityLevel(QualitySetter.iPhone4);
			Application.targetFrameRate = 30;
			mUISize = DeviceScreenSize.BIG;
			DynamicShadows = false;
			mShaderLOD = QualitySetter.ShaderLODLowest;
			SetShaderLOD(mShaderLOD);
			SaveQualityLevel();
			PlayerPrefs.SetInt("SafeMode", 0);
			PlayerPrefs.Save();
			// The keys were just saved, so this call takes the branch below and returns true.
			return (this.LoadQualityLevel());
		}
		
		// ShaderQuality is not required here. When it is missing, mShaderLOD keeps its current
		// value.
		if( PlayerPrefs.HasKey("QualityLevel") 
			&& PlayerPrefs.HasKey("TargetFrameRate") 
			&& PlayerPrefs.HasKey("DeviceSize") 
			&& PlayerPrefs.HasKey("DynamicShadows"))
		{
			// The flag covers applying the stored values, so settings that end the process here
			// are replaced by minimums on the next start.
			PlayerPrefs.SetInt("SafeMode", 1);
			PlayerPrefs.Save();
			
			QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("QualityLevel"));
			Application.targetFrameRate = PlayerPrefs.GetInt("TargetFrameRate");
			// The stored int is cast as it stands, with no range check against the three enum
			// values.
			mUISize = (DeviceScreenSize)PlayerPrefs.GetInt("DeviceSize");
			DynamicShadows = Convert.ToBoolean(PlayerPrefs.GetInt("DynamicShadows"));
			if (PlayerPrefs.HasKey("ShaderQuality")) 
			{
				mShaderLOD = PlayerPrefs.GetInt("ShaderQuality");
				if (mShaderLOD < ShaderLODLowest)
				{
					mShaderLOD = ShaderLODLowest;
				}
			}
			SetShaderLOD(mShaderLOD);
			
			PlayerPrefs.SetInt("SafeMode", 0);
			PlayerPrefs.Save();
			return true;
		}

		// Returning false tells SetQualityByDeviceModel to choose settings from the API level.
		return false;
	}

	#endregion
}
