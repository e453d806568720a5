using UnityEngine;

public class LeaderStatsIndicator : MonoBehaviour {
	public GameObject background;
	
	private Transform mTransform;
        public Transform cachedTransform {
                get { if (!mTransform) mTransform = transform; return mTransform; }
        }

        private GameObject mGameObject;
        public GameObject cachedGameObject {
                get { if (!mGameObject) mGameObject = gameObject; return mGameObject; }
        }

    public UILabel healthLabel; // health label in skills screen
    public UILabel damageLabel; // damage label in skills screen
    public UILabel speedLabel; // speed label in skills screen

	public LeaderShopLeaderTab shop;

    public LeaderTalents talents; // talents class
	
	private float[] leaderStats = new float[3]; // Health - Damage - Move 

	private bool initialized = false;
	private LeaderStatsBase parentClass;
	private int[] currentSkillPoints = null; // Skillpoints by index
	private int[] additionalSkillpoints = null; // Added skillpoints of leader by index
	
	private UnitLevelStat baseStats = null;

    void Start() {
        Refresh();
    }

    /// <summary>
    /// This runs only once. The parent is expected to carry LeaderStatsBase; if it doesn't, the
    /// skill path logs an error and shows nothing.
    /// </summary>
    private void CheckInit() {
        if (initialized)
            return;

        initialized = true;
        parentClass = cachedTransform.parent.GetComponent<LeaderStatsBase>();
		// The background stays visible only when the parent is a LeaderShopLeaderTab.
		if(background != null){		
			LeaderShopLeaderTab shop = cachedTransform.parent.GetComponent<LeaderShopLeaderTab>();
			if(shop == null){
				NGUITools.SetActive(background,false);
			}
		}
		
		// Same order as LeaderStatsBase's arrays, so indices 0 to 2 line up with health, damage
		// and speed.
		currentSkillPoints = new int[7]  {LeaderManager.Instance.Leader_Points_Hitpoints, LeaderManager.Instance.Leader_Points_Damage, LeaderManager.Instance.Leader_Points_Movement, LeaderManager.Instance.Leader_Points_Active1, LeaderManager.Instance.Leader_Points_Active2, LeaderManager.Instance.Leader_Points_Passive1, LeaderManager.Instance.Leader_Points_Passive2};
		additionalSkillpoints = new int[7];
    }

    public void Refresh() {
        if (LeaderManager.Instance.Leader != UnitTypes.NONE)
            Refresh(LeaderManager.Instance.Leader);
        else
            Refresh(UnitTypes.LEADER_WALKER_LE_PLANC);
    }

    /// <summary>
    /// When talents is set, it takes precedence and the shop path is not used.
    /// </summary>
    public void Refresh(UnitTypes leaderType) {
        CheckInit();

        if (talents != null) {
            UpdateLeaderIndicatorFromSkill(leaderType);
        }
        else if (shop != null) {
            UpdateLeaderIndicatorFromShop(leaderType);
        }
    }
    
    private void UpdateLeaderIndicatorFromSkill(UnitTypes leaderType) {
        if (parentClass == null)
        {
            Debug.LogError("parentClass is null for " + leaderType.ToString());
            return;
        }

        // These arrays are the parent's own arrays, not copies. Changes the parent makes show up
        // on the next Refresh.
        if (parentClass.originalValues!=null)
            currentSkillPoints = parentClass.originalValues;
        if (parentClass.additionalValues!=null)
            additionalSkillpoints = parentClass.additionalValues;

        // A multiplier of 1.0 means no change. Indices are 0 for health, 1 for damage and 2 for
        // speed.
        float[] statModPercents = new float[3] { 1.0f, 1.0f, 1.0f };
        bool[] statDisplayHighlight = new bool[3] { false, false, false };

		baseStats = UnitManager.Instance.GetUnitLevelStats(leaderType,0);
		
		if (baseStats == null)
		{
		    Debug.LogError("baseStats is null for " + leaderType.ToString());
            return;
		}
		
		leaderStats = new float []{baseStats.maxHitpoints,baseStats.damage,baseStats.walkSpeed};
		int index = 0;
		if(leaderType == UnitTypes.LEADER_WALKER_LE_PLANC){//Added Sniper skill which changes the damage
			index = 6;
			// Points count levels, and lookups are zero-based: 2 points read talent level 1. Zero
			// points means the talent is not learned.
			if(currentSkillPoints[index] + additionalSkillpoints[index] != 0){ // Updates the damage in Leader profile stats
				statModPercents[1] = LeaderManager.Instance.GetTalentByLevel(TalentTypes.SNIPER, UnitTypes.LEADER_WALKER_LE_PLANC, currentSkillPoints[index] + additionalSkillpoints[index] - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
				if (additionalSkillpoints[index] != 0) // Picks up highlighted new value and changes its color in profile stats overlay
				    statDisplayHighlight[1] = true;
			}
		}else if(leaderType == UnitTypes.LEADER_CAPTAIN_JACK_BARREL){//Added Weapon Training skill which changes the damage
			index = 5;
			if(currentSkillPoints[index] + additionalSkillpoints[index] != 0){ // Updates the damage in Leader profile stats
				statModPercents[1] = LeaderManager.Instance.GetTalentByLevel(TalentTypes.WEAPON_TRAINING, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, currentSkillPoints[index] + additionalSkillpoints[index] - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
				if (additionalSkillpoints[index] != 0) // Picks up highlighted new value and changes its color in profile stats overlay
                    statDisplayHighlight[1] = true;
			}
		} else if (leaderType == UnitTypes.LEADER_MAXWELL) { // Max Well leader stats modifiers applying
            // Maxwell reads two slots: Bombsuit scales health and Gunpowder scales damage.
            index = 6; // Check for bomb suite skillpoint level
            if (currentSkillPoints[index] + additionalSkillpoints[index] != 0) {
                statModPercents[0] = LeaderManager.Instance.GetTalentByLevel(TalentTypes.BOMBSUIT, UnitTypes.LEADER_MAXWELL, currentSkillPoints[index] + additionalSkillpoints[index] - 1)[SkillModifierType.HITPOINTS_PERCENT];
                if (additionalSkillpoints[index] != 0) // Picks up highlighted new value and changes its color in profile stats overlay
                    statDisplayHighlight[0] = true;
            }
            index = 5; // Check for gunpowder skillpoint level
            if (currentSkillPoints[index] + additionalSkillpoints[index] != 0) {
                statModPercents[1] = LeaderManager.Instance.GetTalentByLevel(TalentTypes.GUNPOWDER, UnitTypes.LEADER_MAXWELL, currentSkillPoints[index] + additionalSkillpoints[index] - 1)[SkillModifierType.BASEDAMAGE_PERCENT];
                if (additionalSkillpoints[index] != 0) // Picks up highlighted new value and changes its color in profile stats overlay
                    statDisplayHighlight[1] = true;
            }
        } 
		UILabel label;
		UILabel[] labels = new UILabel[3] {healthLabel,damageLabel,speedLabel};
		for(int i = 0; i < labels.Length; i++){
			label = labels[i];
			if(label == null) continue; //skips if there is no label
	       	// Stats with at least one point use the upgrade curve at level points-1, then the
	       	// talent multiplier. Example: health 100, upgrade +20 and multiplier 1.1 gives 132.
	       	if (currentSkillPoints[i] + additionalSkillpoints[i] > 0) {
				label.text = (GetUpgradableStat(i, leaderType, leaderStats[i], currentSkillPoints[i] + additionalSkillpoints[i] - 1) * statModPercents[i]).ToString();
				// Color change when leader stat values get modified
	            label.color = additionalSkillpoints[i] == 0 && !statDisplayHighlight[i] ? Color.white : Color.green;
	        }
	        else {
				label.text = (leaderStats[i]*statModPercents[i]).ToString();
	            label.color = (!statDisplayHighlight[i] ? Color.white : Color.green);
	        }
	    }
    }
	
	private void UpdateLeaderIndicatorFromShop(UnitTypes leaderType) {
		float hpStat, dmgStat;
		baseStats = UnitManager.Instance.GetUnitLevelStats(leaderType,0);
		if(baseStats == null){//Error output when check fails
			Debug.LogError("baseStats is null for " + leaderType.ToString());
            return;
		}
		// Base stats of the leader
		leaderStats = new float []{baseStats.maxHitpoints,baseStats.damage,baseStats.walkSpeed};
		// Overlay stats displays in leader profile overlay for selected leaders
		if(LeaderManager.Instance.GetHealthPoints(leaderType) == 0){
			hpStat = leaderStats[0]*LeaderManager.Instance.GetLeaderHitpointsBuffPercents(leaderType);
			healthLabel.text = hpStat.ToString();
		} else{
			dmgStat = (leaderStats[0]+LeaderManager.Instance.GetHitpointsUpgrade(leaderType, LeaderManager.Instance.GetHealthPoints(leaderType) - 1, false))*LeaderManager.Instance.GetLeaderHitpointsBuffPercents(leaderType); //HP
			healthLabel.text = dmgStat.ToString();
		}

		if(LeaderManager.Instance.GetDamagePoints(leaderType) == 0){
			damageLabel.text = (leaderStats[1]*LeaderManager.Instance.GetLeaderDamageBuffPercents(leaderType)).ToString();
		} else{
			damageLabel.text = ((leaderStats[1]+LeaderManager.Instance.GetDamageUpgrade(leaderType, LeaderManager.Instance.GetDamagePoints(leaderType) - 1, false))*LeaderManager.Instance.GetLeaderDamageBuffPercents(leaderType)).ToString();
		}

		if(LeaderManager.Instance.GetSpeedPoints(leaderType) == 0){
			speedLabel.text = (leaderStats[2]*LeaderManager.Instance.GetLeaderSpeedBuffPercents(leaderType)).ToString();
		} else{
			// The speed upgrade is a percentage: 10 gives walkSpeed × 1.1, then the buff is
			// applied.
			speedLabel.text = (leaderStats[2]*(1 + .01f*LeaderManager.Instance.GetSpeedUpgrade(leaderType, LeaderManager.Instance.GetSpeedPoints(leaderType) - 1, false))*LeaderManager.Instance.GetLeaderSpeedBuffPercents(leaderType)).ToString();
		}
	}

    private float GetUpgradableStat(int index, UnitTypes type, float reference, int level) {
        switch (index) {
            // Hitpoints
            case 0:
                // Health and damage upgrades are added flat to the base value.
                return reference + LeaderManager.Instance.GetHitpointsUpgrade(type, level, false);
            // Damage
            case 1:
                return reference + LeaderManager.Instance.GetDamageUpgrade(type, level, false);
            // Speed
            case 2:
                // Speed is scaled, not added: a base of 4 with an upgrade of 25 gives 5.
                return reference * (1 + .01f * LeaderManager.Instance.GetSpeedUpgrade(type, level, false));
        }
        // Any other index returns the base value unchanged.
        return reference;
    }
}
