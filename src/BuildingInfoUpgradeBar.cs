/*
 * Shows the remaining upgrade time of the building behind the enclosing BuildingPanel as a
 * countdown label, a progress slider and a skull price, refreshed once a second. Start looks up
 * the panel and hides this object unless its building is upgrading. On the first enable, Unity
 * runs OnEnable before Start, so buildingPanel is still null and nothing starts; on later enables,
 * OnEnable restarts the refresh coroutine. UpdateTime stops once the ready time has passed.
 */
using UnityEngine;
using System;
using System.Collections;

public class BuildingInfoUpgradeBar : MonoBehaviour {

	public UILabel mLabel;

	public UISlider mSlider;

    public UILabel priceLabel;
	
	BuildingPanel buildingPanel;
    /// <summary>
    /// Cached so each loop iteration yields the same one-second wait instead of allocating a new
    /// one.
    /// </summary>
    WaitForSeconds updateDelay = new WaitForSeconds(1.0f);

	// Use this for initialization
	void Start () 
	{
		buildingPanel = NGUITools.FindInParents<BuildingPanel>(gameObject);
		
		if (buildingPanel) 
		{	
			
			if ( buildingPanel.ParentBuilding && buildingPanel.ParentBuilding.Upgrading )
			{
				NGUITools.SetActive(gameObject, true);
				StartCoroutine(UpdateTime());
				return;
			}
		}

		NGUITools.SetActive(gameObject, false);
	}
    void OnEnable()
    {
        if (buildingPanel == null)
        {
            return;
        }

        StartCoroutine(UpdateTime());
    }
	IEnumerator UpdateTime()
	{
		// The loop also ends when the panel or building is destroyed or this component is
		// disabled; Unity stops coroutines when the object is deactivated, so OnEnable starts a
		// fresh one.
		while (buildingPanel && buildingPanel.ParentBuilding && enabled)
		{
			if (buildingPanel.ParentBuilding.ConstructionReady > NetworkManager.GetCurrentUTCTime())
			{
				TimeSpan ts = buildingPanel.ParentBuilding.ConstructionReady - NetworkManager.GetCurrentUTCTime();
				float textRemaning = (float)ts.TotalSeconds;
				textRemaning = Mathf.Max(textRemaning, 0);
				// Progress fraction: with a BuildingTime of 100 and 25 seconds left, the ratio is
				// 1 - 25/100 = 0.75.
				float ratio = 1 - (textRemaning / buildingPanel.ParentBuilding.BuildingTime);
                
                if (ratio > 1)
                {
                    ratio = 1;
                }
                if (mSlider)
                {
                    mSlider.value = ratio;
                }

                if (mLabel)
                {
                    mLabel.text = ToolKit.GetTimeAsString(ts);
                }
                if (priceLabel)
                {
                    // TotalMinutes * 60 passes the remaining time in seconds.
                    int skulls = NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME_BUILDING, ts.TotalMinutes * 60);
                    if (skulls < 1)
                    {
                        priceLabel.text = Language.Get("LEADER_SELECT_FREE", "Text");

                        // A single TweenScale is added once and reused while the cost stays
                        // under one skull.
                        TweenScale tween = priceLabel.cachedGameObject.GetComponent<TweenScale>();
                        if (tween == null)
                        {
                            tween = priceLabel.cachedGameObject.AddComponent<TweenScale>();
                            tween.from = new Vector3(1f, 1f, 1f);
                            tween.to = new Vector3(1.25f, 1.25f, 1.25f);
                            tween.duration = 1f;
                            tween.style = UITweener.Style.PingPong;
                            tween.method = UITweener.Method.BounceOut;
                            tween.ResetToBeginning();
                            tween.enabled = true;
                            tween.PlayForward();
                        }
                    }
                    else
                    {
                        priceLabel.text = skulls.ToString();
                    }
                }
            }
			else
			{
				yield break;
			}
			
			yield return updateDelay;
		}
	}
}
