// Stand-in for the UniRate app-rating plug-in (UniRate and the game-event listener
// UniRateListener): it is told of the significant events and keeps whether the rate page was
// asked for; it shows no prompt and opens no store page.
using UnityEngine;

public class UniRate : MonoBehaviour
{
	private static UniRate _instance;

	/// <summary>True once the rate page was asked for (until reset).</summary>
	public bool ratedThisVersion { get; private set; }

	public static UniRate Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<UniRate>();
				if (_instance == null)
				{
					GameObject go = new GameObject("UniRateManager");
					_instance = go.AddComponent<UniRate>();
					DontDestroyOnLoad(go);
				}
			}
			return _instance;
		}
	}

	public void LogEvent(bool canPromptForRating)
	{
	}

	/// <summary>Keeps that the page was asked for; no store page is opened.</summary>
	public void OpenRatePage()
	{
		ratedThisVersion = true;
		Debug.Log("[UniRate] rate page requested (not opened)");
	}

	public void Reset()
	{
		ratedThisVersion = false;
	}
}

/// <summary>Passes the game's significant events on to UniRate.</summary>
public class UniRateListener : MonoBehaviour
{
	public static UniRateListener instance;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void LevelUp()
	{
		UniRate.Instance.LogEvent(true);
	}

	public void BattleWon()
	{
		UniRate.Instance.LogEvent(true);
	}

	public void FullReset()
	{
		UniRate.Instance.Reset();
	}
}
