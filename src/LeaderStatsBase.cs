/*
 * Backs the leader profile screen: on Awake it shows the current leader's image, falling back to
 * LEADER_WALKER_LE_PLANC when no leader is set, and it maps talents and leader types to icon names
 * and localized descriptions. Its two seven-slot arrays hold skill points that a
 * LeaderStatsIndicator on a child object reads and uses in place of its own defaults.
 */
using UnityEngine;

public class LeaderStatsBase : MonoBehaviour {
	private Transform mTransform;
        /// <summary>
        /// Fetched on first access and then reused, so later reads skip the component lookup.
        /// </summary>
        public Transform cachedTransform {
                get { if (!mTransform) mTransform = transform; return mTransform; }
        }
        private GameObject mGameObject;
        public GameObject cachedGameObject {
                get { if (!mGameObject) mGameObject = gameObject; return mGameObject; }
        }
	
	[HideInInspector]
	public int[] additionalValues = new int[7];
	[HideInInspector]
	public int[] originalValues = new int[7];

    [HideInInspector]
    public GameObjectImageGenerator leaderImage;

    public EnableBuildingCamera Leader3DImage;

    internal void Awake() {
        RefreshLeaderPartical(LeaderManager.Instance.Leader);
    }

    /// <summary>
    /// Does nothing when no leaderImage is assigned; the 3D camera move starts only after the image
    /// has been set.
    /// </summary>
    internal void RefreshLeaderPartical(UnitTypes leader)
    {
        if (leaderImage != null)
        {
            if (leader == UnitTypes.NONE)
            {
                leaderImage.SetLeaderLoungeUnit(UnitTypes.LEADER_WALKER_LE_PLANC);
            }
            else
            {
                leaderImage.SetLeaderLoungeUnit(leader);
            }

            if (Leader3DImage)
                Leader3DImage.EnableMoving(0.5f);
        }
    }

	
        /// <summary>
        /// Returns an empty string for talents with no sprite entry, so a missing key never throws.
        /// </summary>
        public string GetTalentIconName(TalentTypes talentType){
                if(!LeaderManager.LeaderSkillSpriteNamesPerType.ContainsKey(talentType))
                    return string.Empty;
                return LeaderManager.LeaderSkillSpriteNamesPerType[talentType];
        }

    /// <summary>
    /// Leader types not listed here, including NONE, get an empty description.
    /// </summary>
    public string GetLeaderDescription(UnitTypes unitType) {
        switch (unitType) {
            case UnitTypes.LEADER_WALKER_LE_PLANC: return Language.Get("WALKER_DE_PLANK_DESCRIPTION", "Text");
            case UnitTypes.LEADER_BREWMASTER_BOB: return Language.Get("BREWMASTER_BOB_DESCRIPTION", "Text");
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: return Language.Get("JACK_BARREL_DESCRIPTION", "Text");
            case UnitTypes.LEADER_MADAME_JUJU: return Language.Get("MADAME_JUJU_DESCRIPTION", "Text");
            case UnitTypes.LEADER_MAXWELL: return Language.Get("LEADER_MAXWELL_DESCRIPTION", "Text");
        }

        return string.Empty;
    }
    
    public string GetToolTipText()
    {
        return "+10% Smash damage";
    }

    public string GetUnlockRequirementText()
    {
        return "Destroy 15 lighthouses";
    }
}
