/*
 * Fills a leader level label, an XP label and a UISlider on the same object for a given unit type,
 * reading every value from LeaderManager. The slider is looked up once, on the first call to the
 * typed Refresh.
 */
using UnityEngine;

public class XPBar : MonoBehaviour
{
	public UILabel leaderLevelLabel;
	public UILabel Leader_XPLabel;

	private Transform mTrans;
	/// <summary>
	/// Caches the transform on first access so later reads skip the lookup.
	/// </summary>
	public Transform cachedTransform { get { if (!mTrans) mTrans = base.transform; return mTrans; } }

	private GameObject mGameObj;
	public GameObject cachedGameObject { get { if (!mGameObj) mGameObj = base.gameObject; return mGameObj; } }

	UISlider _slider;
	bool cacheDone = false;

	/// <summary>
	/// cacheDone is set regardless of the result, so a missing UISlider is not searched for again.
	/// </summary>
	void Run()
	{
		cacheDone = true;
		_slider = cachedTransform.GetComponent<UISlider>();
	}

	void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
	}

	public void Refresh(UnitTypes _type)
	{
		if (!cacheDone)
		{
			Run();
		}
		
		// NONE shows a placeholder state: level 1, XP 0 and an empty bar.
		if(_type == UnitTypes.NONE)
		{
			if (leaderLevelLabel)
			{
				leaderLevelLabel.text = 1.ToString();
			}
			
			if (Leader_XPLabel)
			{
				Leader_XPLabel.text = 0 + "";
			}
			
			if(_slider != null)
				_slider.value = 0;
		}
		else
		{
			if (leaderLevelLabel)
			{
				leaderLevelLabel.text = LeaderManager.Instance.GetLevel(_type).ToString();
			}
			
			if (Leader_XPLabel)
			{
				// At max level the label shows localized text instead of "current / next", e.g.
				// "340 / 500".
				if(LeaderManager.Instance.GetLeaderIsMaxLevel(_type))
				{
					Leader_XPLabel.text = Language.Get("LEADER_MAX_LEVEL", "Units");
				}
				else
				{
					Leader_XPLabel.text = LeaderManager.Instance.GetXP(_type) + " / " + LeaderManager.Instance.GetXPNext(_type);
				}
			}
			
			if(_slider != null)
				_slider.value = LeaderManager.Instance.GetCurrentXPProgress(_type);
		}
	}
}
