/*
 * Keeps game flags in PlayerPrefs through one instance that survives scene loads: Awake keeps the
 * first copy, destroys later ones and loads data only for the one kept. Loading resets local and
 * unit data whenever FIRST_RUN reads true, and SaveData writes it as 0 so later launches skip that
 * reset. The setters set hasDataChanged, which SaveData clears.
 */
using UnityEngine;


public class GameDataManager : MonoBehaviour {
	public const string FIRST_RUN = @"FirstRun";
	
	private static GameDataManager instance=null;
	public bool hasDataChanged;
	
	private bool InitSingleton() {
		// check singleton
		if( instance != null ) {
			Object.Destroy( gameObject );
			return false;
		}
		ToolKit.DontDestroyOnLoad( gameObject );
		instance = this;
	
		return true;
	}
	
	public static GameDataManager Instance {
		get {
			return instance;
		}
	}
	
	void Awake() {
		if( !InitSingleton() ) {
			return;
		}
		LoadData();
	}
			
	public void LoadData() 
	{
		bool runonce = GetDataBool(FIRST_RUN);
		if (runonce)
		{
			ResetLocalData();
		}
	}
				
	public void SaveData() {		
		PlayerPrefs.SetInt(FIRST_RUN, 0);
		
		// ship it!
		PlayerPrefs.Save();
		hasDataChanged = false;
		return;
		
	}
	
	public void ResetLocalData()
	{
		Instance.ResetData();
		UnitManager.Instance.ResetData();
	}
	
	public void ResetData() 
	{
		if (PlayerPrefs.HasKey(FIRST_RUN))
		{
			PlayerPrefs.DeleteKey(FIRST_RUN);
		}
	}
	
	public bool GetDataBool(string key)
	{
		//See if data exists for our key
		if( PlayerPrefs.HasKey( key ) )
		{
			// -1 stands for a value GetInt could not read as an int, which is handled as a bool
			// stored as a string; for example a stored string "True" is parsed, the key is
			// rewritten as int 1, and true is returned.
			int val = PlayerPrefs.GetInt(key,-1);//-1 logic added to convert from bools to ints
			if(val == -1)//if this returns -1, we are trying to get a bool instead of an int
			{
				bool returnValue = bool.Parse( PlayerPrefs.GetString( key ));
				//cleanup
				PlayerPrefs.DeleteKey(key);
				PlayerPrefs.SetInt(key, returnValue==true?1:0);
				return returnValue;
			}
			else
			{
				return val!=0;
			}
		}
		else
		{
			return false;
		}
	}
	
	public void SetData(string key, string data) {
		// set
		if( PlayerPrefs.HasKey( key ) ) {
			PlayerPrefs.SetString( key, data );
		}
		else {
			PlayerPrefs.SetString( key, data );
			PlayerPrefs.Save();
		}
			
		hasDataChanged = true;
	}
	
	public void SetData(string key, bool data) {
		// set
		if (PlayerPrefs.HasKey(key)) {
			PlayerPrefs.SetInt(key, data ? 1 : 0);
		}
		else {
			PlayerPrefs.SetInt(key, data ? 1 : 0);
			PlayerPrefs.Save();
		}
		hasDataChanged = true;
	}
	
	
}
