/*
 * Shows the leader's unspent skill points as a badge: the label and background sprite start
 * hidden, are shown on enable only when a leader is chosen and has points left, and are hidden
 * again on disable.
 */
using UnityEngine;

public class LeaderTalentIndicator : MonoBehaviour {
	private Transform mTransform;
        public Transform cachedTransform {
                get { if (!mTransform) mTransform = transform; return mTransform; }
        }
	
	public UILabel pointText;
	private UISprite bg;

	void Awake(){
		bg = cachedTransform.GetComponent<UISprite>();
		if(pointText)
			pointText.enabled = false;
		if(bg)
			bg.enabled = false;
	}
	void OnEnable () {
		bool activate = LeaderManager.Instance.Leader != UnitTypes.NONE && LeaderManager.Instance.GetLeaderByUnit(LeaderManager.Instance.Leader).RemainingSkillpoint != 0;
		if(pointText)
			pointText.enabled = activate;
		if(bg)
			bg.enabled = activate;
		UpdateIndicator();
	}

	void OnDisable(){
		if(pointText)
			pointText.enabled = false;
		if(bg)
			bg.enabled = false;
	}
	
	public void UpdateIndicator () {
		// Counts from the manager's totals, not the per-leader value OnEnable checks; zero hides
		// the badge through OnDisable.
		int remainingPoints = LeaderManager.Instance.Leader_Skillpoints - LeaderManager.Instance.GetLeaderUsedSkillpoints();
		if(remainingPoints == 0){
			OnDisable();
		}else{
			if(pointText){
				pointText.enabled = true;
				pointText.text = remainingPoints.ToString();
			}
			if(bg){
				bg.enabled = true;
			}
		}
	}
}
