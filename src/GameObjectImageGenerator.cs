/*
 * Renders a single preview object, such as a unit, building or offer chest, through a dedicated
 * camera whose target texture callers read with GetRenderTexture. Each Set method destroys the
 * previous preview, loads and instantiates a prefab as a child of this transform at its local
 * origin, starts an idle or requested animation and, on success, calls reCenter. reCenter sizes
 * the camera distance from the largest renderer, applies the background color and moves the whole
 * preview onto the TextureRenderer layer. Update keeps an attached RtsCamera following the current
 * target and can switch the camera off once it stops moving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectImageGenerator : MonoBehaviour
{
	/// <summary>
	/// Camera that draws the preview; reCenter and Update dereference it, so it must be assigned
	/// before a preview is set.
	/// </summary>
	public Camera		mCamera;
	/// <summary>
	/// Replaced in reCenter by whatever RtsCamera sits on mCamera, which may be none.
	/// </summary>
	public RtsCamera	rtsCamera;
	
	/// <summary>
	/// Overwritten by reCenter with the computed framing distance; Update copies it to the
	/// RtsCamera.
	/// </summary>
	public float		distanceToCenter 	= 2;
	/// <summary>
	/// When set, Update disables mCamera on any frame where its transform reports no change.
	/// </summary>
	public bool			RenderOnlyWhenCameraMoved;
	/// <summary>
	/// Applied to mCamera as its background color in reCenter.
	/// </summary>
	public Color        BackgroundColor     = new Color(69.0f / 255.0f, 101.0f / 255.0f, 123.0f / 255.0f);
	
	/// <summary>
	/// The preview instance owned by this generator; each Set method destroys it before making a
	/// new one.
	/// </summary>
	private GameObject 			targetObject;
	private Transform			targetTransform;
	private Transform 			mTransform;
	/// <summary>
	/// Random idle player added in SetLeaderLoungeUnit; OverrideRandomAnimation goes through it.
	/// </summary>
	private PlayRandomAnimation playRandomAnim;

	/// <summary>
	/// Lazily caches this component's transform on first use.
	/// </summary>
	public Transform cachedTransform {
		get {
			if (mTransform == null ) {
				mTransform = transform;
			}
			
			return mTransform;
		}
	}
	
	private void Awake() {
		
	}
	
	/// <summary>
	/// Returns null when no camera is assigned, otherwise the camera's target texture, which may
	/// itself be null.
	/// </summary>
	public RenderTexture GetRenderTexture() {
		if (mCamera == null)	return null;
		
		return mCamera.targetTexture;
	}

    /// <summary>
    /// Shows the unit and, when its Animation holds states whose names contain
    /// Leaders_Lounge_UI_Idle_0, adds a PlayRandomAnimation that cycles through them with a 0.3
    /// cross-fade. NONE, a failed spawn or no matching states add no player.
    /// </summary>
    public void SetLeaderLoungeUnit(UnitTypes type)
    {
        if (type == UnitTypes.NONE)
            return;

        SetUnit(type);

        //Let's start to play some cool animations in the lounge :)
        if (targetObject == null)
            return;

        List<string> animations = new List<string>();
        Animation anim = targetObject.GetComponent<Animation>();
        if(anim)
        {
            foreach (AnimationState state in anim)
            {
                if (state.name.Contains("Leaders_Lounge_UI_Idle_0"))
                    animations.Add(state.name);
            }

            if(animations.Count > 0)
            {
                playRandomAnim = targetObject.AddComponent<PlayRandomAnimation>();
                playRandomAnim.CrossFade = 0.3f;
                playRandomAnim.Initialize(animations.ToArray());
            }
        }
    }

    /// <summary>
    /// Forwards one animation to the lounge player for a single play; without such a player the
    /// call does nothing.
    /// </summary>
    public void OverrideRandomAnimation(string animationName)
    {
        if (playRandomAnim)
        {
            playRandomAnim.OverrideOneTime(animationName);
        }
    }

	/// <summary>
	/// Upgrade levels default to 0: leaders read theirs from LeaderManager, and other units read
	/// the player's upgrades at the player's stronghold and the defenders' upgrades elsewhere, with
	/// a missing unit or upgrade key keeping 0. The hit point level picks the prefab and the damage
	/// level picks the attached weapon.
	/// </summary>
	public void SetUnit(UnitTypes unitType, string animName = "")
    {
        if (unitType == UnitTypes.NONE) return;

        if (targetObject != null)
        {
            Destroy(targetObject);
        }
        targetObject = null;

        int damageUpgradeLevel = 0;
        int hitPointsUpgradeLevel = 0;

        if (LeaderManager.Instance.UnitIsLeader(unitType))
        {
            damageUpgradeLevel = LeaderManager.Instance.GetDamagePoints(unitType);
            hitPointsUpgradeLevel = LeaderManager.Instance.GetHealthPoints(unitType);
        }
        else
        {
            Dictionary<UnitTypes, Dictionary<UpgradeType, int>> upgradesByUnitType;
            if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                upgradesByUnitType = UnitManager.Instance.PlayerUpgrades;
            }
            else
            {
                upgradesByUnitType = UnitManager.Instance.DefenderUpgrades;
            }

            if (upgradesByUnitType.ContainsKey(unitType))
            {
                if (upgradesByUnitType[unitType].ContainsKey(UpgradeType.Damage))
                {
                    damageUpgradeLevel = upgradesByUnitType[unitType][UpgradeType.Damage];
                }
                if (upgradesByUnitType[unitType].ContainsKey(UpgradeType.Hitpoints))
                {
                    hitPointsUpgradeLevel = upgradesByUnitType[unitType][UpgradeType.Hitpoints];
                }
            }
        }

        UnityEngine.Object prefab = UnitManager.Instance.GetPrefabForUnitType(unitType, hitPointsUpgradeLevel);

		if( prefab == null )	return;

		targetObject = (GameObject) UnityEngine.Object.Instantiate(prefab);

		if( targetObject == null )	return;

        UnitManager.Instance.AttachWeaponPrefabForUnitType(unitType, targetObject, damageUpgradeLevel);

        targetTransform = targetObject.transform;
		targetTransform.parent = cachedTransform;
		targetTransform.localPosition = Vector3.zero;
        targetTransform.localRotation = Quaternion.identity;
        targetTransform.localScale = Vector3.one;

        // An empty animName leaves the prefab's own animation state; a name missing from the clip
        // list only logs an error.
        if (animName != string.Empty) 
		{
			Animation animation = targetObject.GetComponent< Animation >();
			// The Animation may sit on the root or on a child, so the root is checked first.
			if( animation == null )	animation = targetObject.GetComponentInChildren< Animation >();

			if( animation != null ) 
			{
				if( animation.GetClip(animName) )
				{
					animation.Play( animName );
				}
				else
				{
					Debug.LogError( "Tried to play an animation the target does not have!" );
				}
			}
			else 
			{
				Debug.LogError( "Tried to play an animation on an object without animation component!" );
			}
		}

		reCenter();
	}
	
	/// <summary>
	/// A null building leaves the current preview in place.
	/// </summary>
	public void SetBuilding(Building building) {
		if( building == null )	return;
		
		if( targetObject != null ) {
			Destroy( targetObject );
		}
		targetObject = null;
		
		GameObject prefab = null;
		
		DefensiveUnit unit = null;
		// The four defensive unit building types preview the unit they spawn, using
		// playerArmorLevel to pick its prefab and playerWeaponLevel for its weapon.
		if( building.buildingType == eBuildingType.DEFENSIVE_UNIT_CLUBBER ||
		   building.buildingType == eBuildingType.DEFENSIVE_UNIT_SCALLYWAG ||
		   building.buildingType == eBuildingType.DEFENSIVE_UNIT_SCOUNDREL ||
			building.buildingType == eBuildingType.DEFENSIVE_UNIT_SEADOG) {
			unit = (DefensiveUnit) building;
			
			prefab = UnitManager.Instance.GetPrefabForUnitType(unit.UnitToSpawn, unit.playerArmorLevel) as GameObject;
		} else {
			// Levels past the end of the prefab list fall back to the last entry: Level 5 with
			// three prefab strings uses index 2.
			var levelIndex = building.Level >= building.levelPrefabsString.Length ? building.levelPrefabsString.Length - 1 : building.Level;
			string prefabString = building.levelPrefabsString[levelIndex];
			
			prefab = ResourceManager.Load(prefabString) as GameObject;
		}

		if( prefab == null )	return;
		
		targetObject = UnityEngine.Object.Instantiate(prefab) as GameObject;

		if( targetObject == null )	return;
		
		targetTransform = targetObject.transform;
		targetTransform.parent = cachedTransform;
		targetTransform.localPosition = Vector3.zero;
		targetTransform.localRotation = Quaternion.identity;
		
		if( unit != null ) {
			UnitManager.Instance.AttachWeaponPrefabForUnitType(unit.UnitToSpawn, targetObject, unit.playerWeaponLevel);
		} else {
			// Other buildings play Idle, or Random_Event01 when there is no Idle, and loop
			// whichever clip plays.
			Animation animation = targetObject.GetComponent< Animation >();
			if( animation == null )	animation = targetObject.GetComponentInChildren< Animation >();
			
			if( animation ) {
				if( animation.GetClip("Idle") ) {
					animation.Play("Idle");
				} else if( animation.GetClip("Random_Event01") ) {
					animation.Play("Random_Event01");
				}
				
				animation.wrapMode = WrapMode.Loop;
			}
		}
		
		reCenter();
	}
	
	/// <summary>
	/// Loads the prefab straight from Resources by path rather than from a Building; a null path
	/// keeps the current preview.
	/// </summary>
	public void SetBuilding(string prefabString) {
		if( prefabString == null )	return;
		
		if( targetObject != null ) {
			Destroy( targetObject );
		}
		targetObject = null;
		
		UnityEngine.Object prefab = null;
		
		prefab = Resources.Load( prefabString );

		if( prefab == null )	return;
		
		targetObject = (GameObject) UnityEngine.Object.Instantiate(prefab);

		if( targetObject == null )	return;

        targetTransform = targetObject.transform;
		targetTransform.parent = cachedTransform;
		targetTransform.localPosition = Vector3.zero;
		targetTransform.localRotation = Quaternion.identity;
        targetTransform.localScale = Vector3.one;

        Animation animation = targetObject.GetComponent< Animation >();
		if( animation == null )	animation = targetObject.GetComponentInChildren< Animation >();
		
		if( animation ) {
			if( animation.GetClip("Idle") ) {
				animation.Play("Idle");
			} else if( animation.GetClip("Random_Event01") ) {
				animation.Play("Random_Event01");
			}
			
			animation.wrapMode = WrapMode.Loop;
		}

		reCenter();
	}

    /// <summary>
    /// Builds an offer chest scaled uniformly by scale, then adds reward icons as its children, so
    /// the icons inherit that scale.
    /// </summary>
    public void SetChest(string prefabString, int scale, string animationToPlay, OffersManager.Offer offer)
    {
        if (prefabString == null)
        {
            return;
        }

        if (targetObject != null)
        {
            Destroy(targetObject);
        }
        targetObject = null;

        UnityEngine.Object prefab = null;

        prefab = Resources.Load(prefabString);

        if (prefab == null)
        {
            return;
        }

        targetObject = (GameObject)UnityEngine.Object.Instantiate(prefab);

        if (targetObject == null)
        {
            return;
        }

        targetTransform = targetObject.transform;
        targetTransform.parent = cachedTransform;
        targetTransform.localPosition = Vector3.zero;
        targetTransform.localRotation = Quaternion.identity;
        targetTransform.localScale = Vector3.one * scale;

        // Tracks prefab paths already spawned so each reward icon appears at most once per chest.
        HashSet<string> assetsToSpawn = new HashSet<string>();

        // The skull decoration is spawned for every chest, whatever the rewards, and is not
        // counted in the set.
        SpawnPrefab("SpecialOffers/OfferSkulls_Prefab", targetTransform);

        for (int i = 0; i < offer.Rewards.Count; ++i)
        {
            // A FILL_UP reward shows both the rum and the gold icons.
            if (offer.Rewards[i].Type == OffersManager.RewardType.FILL_UP)
            {
                if (!assetsToSpawn.Contains("SpecialOffers/OfferRum_Prefab"))
                {
                    assetsToSpawn.Add("SpecialOffers/OfferRum_Prefab");
                    SpawnPrefab("SpecialOffers/OfferRum_Prefab", targetTransform);
                }

                if (!assetsToSpawn.Contains("SpecialOffers/OfferGold_Prefab"))
                {
                    assetsToSpawn.Add("SpecialOffers/OfferGold_Prefab");
                    SpawnPrefab("SpecialOffers/OfferGold_Prefab", targetTransform);
                }
            }
            else
            {
                // Rewards with no icon map to an empty path; it is still added to the set, while
                // SpawnPrefab skips it.
                string prefabToSpawn = GetPrefab(offer.Rewards[i]);
                if (!assetsToSpawn.Contains(prefabToSpawn))
                {
                    assetsToSpawn.Add(prefabToSpawn);
                    SpawnPrefab(prefabToSpawn, targetTransform);
                }
            }
        }

        //Manage skull layout when only 1 icon
        if (assetsToSpawn.Count == 1)
        {
            SpawnPrefab("SpecialOffers/OfferSkullsExtra_Prefab", targetTransform);
        }

        // Only the first Animation found in the chest hierarchy is used; a missing clip leaves it
        // unplayed, but the loop mode is still set.
        Animation animation = targetObject.GetComponentInChildren<Animation>();

        if (animation)
        {
            if (animation.GetClip(animationToPlay))
            {
                animation.Play(animationToPlay);
            }

            animation.wrapMode = WrapMode.Loop;
        }

        reCenter();
    }

    /// <summary>
    /// Maps a reward to its icon prefab path; resource boosts choose gold or rum by their currency,
    /// and types without an icon, including any unlisted one, return an empty string.
    /// </summary>
    private string GetPrefab(OffersManager.Reward reward)
    {
        switch (reward.Type)
        {
            case OffersManager.RewardType.CARPENTER_UPGRADE:
                return "SpecialOffers/OfferCarpenter_Prefab";
            case OffersManager.RewardType.IMMUNITY:
                return "SpecialOffers/OfferImmunity_Prefab";
            case OffersManager.RewardType.RESOURCE_BOOST:
                if(reward.GetBoostCurrency() == InGameCurrency.GOLD)
                    return "SpecialOffers/OfferGold_Prefab";
                else
                    return "SpecialOffers/OfferRum_Prefab";
            case OffersManager.RewardType.DECORATIVE_BUILDING:
            case OffersManager.RewardType.UNLOCK_LEADER:
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Places an extra prefab at the parent's origin with unit local scale; the locals keep the
    /// targetObject field pointing at the main preview. Empty paths and failed loads are ignored.
    /// </summary>
    private void SpawnPrefab(string prefabPath, Transform prefabParent)
    {
        if (prefabPath == string.Empty)
            return;

        UnityEngine.Object prefab = null;

        prefab = Resources.Load(prefabPath);

        if (prefab == null)
        {
            return;
        }

        GameObject targetObject = (GameObject)UnityEngine.Object.Instantiate(prefab);

        if (targetObject == null)
        {
            return;
        }

        Transform targetTransform = targetObject.transform;
        targetTransform.parent = prefabParent;
        targetTransform.localPosition = Vector3.zero;
        targetTransform.localRotation = Quaternion.identity;
        targetTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Framing starts from a minimum radius of 2; each renderer whose extents have a squared length
    /// of at least 0.1 gives half the distance from this transform to the farther of its bounds'
    /// max and min corners, and the largest value above the current radius wins and supplies
    /// targetCenter.
    /// </summary>
    private void reCenter() {
		// Get the largest change
		const float OBJECT_MIN_AREA	= 0.1f;
		float 	boundSize 	= 2;
		
		Renderer[] subChildren = targetObject.GetComponentsInChildren<Renderer>();
        // Stays at the world origin when no renderer beats the starting radius, and the tilt below
        // then aims at that point.
        Vector3 targetCenter = Vector3.zero;

		for (int i = 0; i < subChildren.Length; ++i) {
			Renderer child = subChildren[i];
            if (child == null)
                continue;

            if (child.bounds.extents.sqrMagnitude < OBJECT_MIN_AREA)	continue;
			
			float hMax 			= Mathf.Abs( (child.bounds.max - cachedTransform.position).magnitude );
			float hMin 			= Mathf.Abs( (child.bounds.min - cachedTransform.position).magnitude );
            
            float currBoundSize = Mathf.Max(hMax, hMin) * 0.5f;


			if (currBoundSize > boundSize) {
				targetCenter = child.bounds.center;
                boundSize = currBoundSize;
			}
		}

        // After a 0.2 margin, the distance is the radius over the sine of half the field of view:
        // with nothing larger than 2 the radius becomes 2.2, and a 60 degree camera gives 2.2 /
        // 0.5 = 4.4.
        boundSize += 0.2f;
		
		distanceToCenter = boundSize / Mathf.Sin( Mathf.Deg2Rad * (mCamera.fieldOfView / 2));
  
		
		rtsCamera = mCamera.GetComponent< RtsCamera >();
        mCamera.backgroundColor = BackgroundColor;

		// With an RtsCamera, the offset, distance and tilt are handed to it; otherwise the camera
		// itself is moved back along its line to this transform.
		if( rtsCamera ) {
            rtsCamera.Offset = new Vector3(0, boundSize / 2.0f, 0.0f);
            rtsCamera.Distance = distanceToCenter;
            Quaternion lookQuart = Quaternion.LookRotation(targetCenter - mCamera.transform.position);
            rtsCamera.Tilt = lookQuart.eulerAngles.x;
        } else {
			Vector3	targetVector 		= (cachedTransform.position - mCamera.transform.position).normalized;

			mCamera.transform.position	= cachedTransform.position - (targetVector * distanceToCenter);
			
            mCamera.transform.rotation.SetLookRotation(targetVector);
		}
		
		
		// Every object in the preview is moved to the TextureRenderer layer, replacing whatever
		// layers the prefab used.
		LeaveOnlyImageGeneratorLayer(targetObject, LayerMask.NameToLayer("TextureRenderer"));
	}
	
	/// <summary>
	/// Sets the layer on the root and, by recursion, on every descendant.
	/// </summary>
	private void LeaveOnlyImageGeneratorLayer(GameObject rootObject, int allowedLayer)
	{
	    if (rootObject == null)
	        return;

        rootObject.layer = allowedLayer;
	
	    // Call recursively for all children 
	    Transform childTransform = rootObject.transform;
	    for(int childIndex = 0; childIndex < childTransform.childCount; childIndex++)
	    {
	        Transform childOfChild = childTransform.GetChild(childIndex);
	
	        if (childOfChild == null)
	            continue;
	
	        LeaveOnlyImageGeneratorLayer(childOfChild.gameObject, allowedLayer);
	    }
	}

	private void Update() {
		// The camera is disabled on the first frame its transform reports no change, and this
		// class never enables it again.
		if( RenderOnlyWhenCameraMoved && mCamera.enabled && !mCamera.transform.hasChanged ) {
			mCamera.enabled = false;
		}
		
		// A new preview target makes the RtsCamera snap to it: smoothing is off for the jump, a
		// fixed rotation of 180 and a tilt of 10 replace the tilt set in reCenter, both distances
		// take distanceToCenter, and ForcedUpdate applies them before smoothing returns.
		if( rtsCamera && rtsCamera.FollowTarget != targetTransform ) {
			rtsCamera.Smoothing = false;
			rtsCamera.Follow(targetTransform, true);
			rtsCamera.Rotation = 180;
			rtsCamera.Tilt = 10;
            rtsCamera.Distance = distanceToCenter;
            rtsCamera.CurrDistance = distanceToCenter;
			rtsCamera.ForcedUpdate();
			rtsCamera.Smoothing = true;
		}
	}
}
