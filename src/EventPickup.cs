/*
 * A pickup that grants event currency alongside gold and shows a camera-facing visual. Start sets
 * the event amount from GameManager, raises the pickup and attaches the visual. Collect records
 * the pickup for replays and updates raid, session, mission and token totals. It then calls
 * CollectFX to play sounds, particles and stacked floating amounts before handing over to the base
 * effects.
 */
using System;
using UnityEngine;

public class EventPickup : Pickup
{
	public override void Start()
	{
		base.Start();
		this.m_OtherAmount = GameManager.Instance.EasterFlowerPerCoin;
		base.transform.position += Vector3.up;
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_EventObj);
		gameObject.transform.parent = base.transform;
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;
		Transform transform = Camera.main.transform;
		// The look target shares the pickup's height, so the visual only turns around the vertical
		// axis toward the camera and does not tilt.
		Vector3 lookTarget = new Vector3(transform.position.x, base.transform.position.y, transform.position.z);
		gameObject.transform.LookAt(lookTarget);
		if (this.m_SpawnParticleResource)
		{
			UnityEngine.Object.Destroy((UnityEngine.Object)UnityEngine.Object.Instantiate(this.m_SpawnParticleResource, base.transform.position + Vector3.up + Vector3.up, Quaternion.identity) as GameObject, 2f);
		}
		if (!string.IsNullOrEmpty(this.spawnSound))
		{
			AudioManager.sharedInstance.PlaySound(this.spawnSound, true);
		}
	}

	protected override void Collect(TouchableObject t)
	{
		// Collecting does nothing while a replay runs. While recording, the gold and event amounts
		// are stored in a CollectPickupEvent before any totals change.
		if (ReplayManager.Instance.IsReplaying())
		{
			return;
		}
		if (ReplayManager.Instance.IsRecording())
		{
			ReplayManager.Instance.RecordEvent(new CollectPickupEvent(base.gameObject, this.m_GoldAmount, this.m_OtherAmount));
		}
		RaidManager.Instance.IncreaseBonusItemsLooted(1);
		GameManager.Instance.SessionEventPickups++;
		GameManager.Instance.SessionEventFlowers += GameManager.Instance.EasterFlowerPerCoin;
		if (this.m_GoldAmount > 0)
		{
			if (RaidManager.Instance)
			{
				RaidManager.Instance.IncreaseBonusGold(this.m_GoldAmount);
			}
			if (MissionManager.Instance)
			{
				MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, this.m_GoldAmount);
			}
		}
		// The event amount goes both to the raid's event currency and to the player's saved token
		// count, which is read and written back in one step.
		if (this.m_OtherAmount > 0)
		{
			RaidManager.Instance.AddEventCurrency(this.m_OtherAmount);
			GameManager.Instance.LocalPlayerData.SetTokens(GameManager.Instance.LocalPlayerData.GetTokens() + this.m_OtherAmount);
		}
		this.CollectFX(this.m_GoldAmount, this.m_OtherAmount);
		SquadManager.Instance.cancelTouch = true;
	}

	public override void CollectFX(int gold, int powerup)
	{
		if (AudioManager.sharedInstance)
		{
			AudioManager.sharedInstance.PlaySound(this.m_CollectSfx, true);
		}
		if (this.m_TapParticleResource)
		{
			GameObject original = UnityEngine.Object.Instantiate(this.m_TapParticleResource, this.cachedTransform.position, Quaternion.identity) as GameObject;
			UnityEngine.Object.Destroy(original, 2f);
		}
		if (GUIManager.Instance == null)
		{
			return;
		}
		Vector3 position = this.cachedTransform.position;
		if (this.m_CollectParticleResource)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(this.m_CollectParticleResource, position, Quaternion.identity) as GameObject;
			gameObject.transform.localScale = Vector3.one;
			UnityEngine.Object.Destroy(gameObject, 2f);
		}
		Vector3 centerOffset = Vector3.zero;
		CollectMessage collectMessage;
		// Messages stack downward from the pickup. With gold 5 and an event amount of 3, the coin
		// message sits 60 units below and the event message 120 below; with no gold, the event
		// message takes the 60 slot.
		if (gold > 0)
		{
			centerOffset.y -= 60f;
			collectMessage = GUIManager.Instance.ShowCollectMessage3D(gold, "coin_icon", this.cachedTransform.position, Color.white, string.Empty, true);
			if (collectMessage)
			{
				collectMessage.SetOffset(centerOffset);
			}
		}
		if (powerup > 0)
		{
			centerOffset.y -= 60f;
			CollectMessage collectMessage2 = GUIManager.Instance.ShowCollectMessage3D(powerup, "Easter_Currency_Icon", this.cachedTransform.position, Color.white, string.Empty, true);
			if (collectMessage2)
			{
				collectMessage2.SetOffset(centerOffset);
			}
		}
		base.CollectFX(gold, powerup);
	}

	public GameObject m_EventObj;

	public GameObject m_TapParticleResource;

	public GameObject m_SpawnParticleResource;

	public string spawnSound;
}
