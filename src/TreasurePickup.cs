/*
 * Treasure chest pickup that, on Start, picks a random size from 1 to 3 and spawns the matching
 * chest model as a child. It also sets the pearl payout and plays a short spawn effect. Each frame
 * it spins, and when tapped it credits gold and pearls to the raid, missions and rewards, then
 * shows sound, particles and floating amounts.
 */
using System;
using UnityEngine;

public class TreasurePickup : Pickup
{
    public GameObject m_TreasureChestSmall;
    public GameObject m_TreasureChestMedium;
    public GameObject m_TreasureChestBig;
    public GameObject m_SpawnParticleResource;

    public override void Start()
    {
        base.Start();

        // Pearl payout per chest comes from GameManager, or 0 if it is absent.
        m_OtherAmount = GameManager.Instance ? GameManager.Instance.pearlPerChest : 0;

        // The integer Random.Range excludes its upper bound, so the level is 1, 2 or 3.
        m_ItemLevel = UnityEngine.Random.Range(1, 4);

        // The small chest is the default and covers level 1.
        m_ItemPrefab = m_TreasureChestSmall;
        if (m_ItemLevel == 2)
        {
            m_ItemPrefab = m_TreasureChestMedium;
        }
        else if (m_ItemLevel == 3)
        {
            m_ItemPrefab = m_TreasureChestBig;
        }

        if (m_ItemPrefab)
        {
            GameObject resource_object = Instantiate(m_ItemPrefab) as GameObject;
            resource_object.transform.parent = transform;
            // The model sits one unit above the pickup's origin, with no rotation of its own.
            resource_object.transform.localPosition = Vector3.up;
            resource_object.transform.localRotation = Quaternion.identity;
			Building.CalculateNormals(resource_object);
        }

        if (m_SpawnParticleResource)
        {
            // Spawn particles appear two units up and are destroyed after 2 seconds.
            GameObject particles = Instantiate(m_SpawnParticleResource, transform.position + Vector3.up + Vector3.up, Quaternion.identity) as GameObject;
            Destroy(particles, 2f);
        }
    }

    private void Update()
    {
        if (gameObject != null)
        {
            // Turns 90 degrees per second around the vertical axis, whatever the frame rate.
            gameObject.transform.Rotate(0f, 90f * Time.deltaTime, 0f);
        }
    }

    protected override void Collect(TouchableObject touchedObject)
    {
		// While a replay plays, nothing is credited here. While recording, the amounts are stored
		// as an event before they are applied.
		if(ReplayManager.Instance.IsReplaying())
			return;
	
        if (ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new CollectPickupEvent(gameObject, m_GoldAmount, m_OtherAmount));
        }
        // Gold goes to the raid bonus and the gold mission stat, each only if its manager exists.
        if (this.m_GoldAmount > 0)
        {
            if ((bool)RaidManager.Instance)
            {
                RaidManager.Instance.IncreaseBonusGold(this.m_GoldAmount);
            }
            if ((bool)MissionManager.Instance)
            {
                MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, this.m_GoldAmount);
            }
        }
        // Pearls are credited as a chest reward, added to the raid's looted gems and counted as
        // one destroyed pearl.
        if (this.m_OtherAmount > 0)
        {
            GameManager.Instance.AddReward(RewardEventTypes.CHEST, this.m_OtherAmount);
            RaidManager.Instance.IncreaseGemsLooted(this.m_OtherAmount);
            RaidManager.Instance.IncreaseDestroyedPearl();
        }
        this.CollectFX(this.m_GoldAmount, this.m_OtherAmount);
        SquadManager.Instance.cancelTouch = true;
    }

    /// <summary>
    /// Here a is the gold amount and b the pearl amount; each shows a floating message only when
    /// positive.
    /// </summary>
    public override void CollectFX(int a, int b)
    {
        if (AudioManager.sharedInstance)
        {
            AudioManager.sharedInstance.PlaySound(m_CollectSfx, true);
        }
        if (this.m_CollectParticleResource)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate(this.m_CollectParticleResource, base.transform.position + Vector3.up + Vector3.up, Quaternion.identity) as GameObject;
            UnityEngine.Object.Destroy(gameObject, 2f);
        }

        if (GUIManager.Instance == null)
        {
            return;
        }
        CollectMessage collectMessage = null;
        if (a > 0)
        {
            collectMessage = GUIManager.Instance.ShowCollectMessage3D(a, "coin_icon", this.cachedTransform.position, Color.white, string.Empty);
        }
        // When both amounts are positive, the pearl message is shifted 60 units down from the gold
        // message's position.
        if (b > 0)
        {
            collectMessage = GUIManager.Instance.ShowCollectMessage3D(b, "PearlShop_Pearl_Currency", this.cachedTransform.position, Color.white, string.Empty);
            if (collectMessage)
            {
                collectMessage.SetOffset(new Vector3(0f, -60f, 0f));
            }
        }
        base.CollectFX(a, b);
    }

    public override void ConfigureFromBuildingLevel(BuildingLevel buildingLevel)
    {
        base.ConfigureFromBuildingLevel(buildingLevel);

		// Building levels 1–3 map to chest size 1, 4–7 to size 2, and 8 and above to size 3.
		m_ItemLevel = buildingLevel.level > 7 ? 3 : (buildingLevel.level > 3 ? 2 : 1);
    }
}
