/*
 * A tappable spinning coin that sits above a building's collider and collects that building's gold
 * when released, except in hostile levels, where it removes itself. The release handler is
 * subscribed in Awake and removed in OnDestroy. When gold storage has room, a release adds the
 * gold, plays a sound, spawns particles, shows a floating amount and bumps the mission stat. It
 * then starts MoveToProfile, which flies the coin toward the top-left of the screen and destroys
 * the whole GameObject. When storage is full, only a message is shown and the coin stays.
 */
using UnityEngine;
using System.Collections;

public class CollectGold : TouchableObject
{
	public GameObject particleResource;
	/// <summary>
	///  ссылка на здание, в котором находится собираемое золото
	/// </summary>
	private Building ownerBuilding;
	public Building OwnerBuilding
	{
		get
		{
			return (ownerBuilding);
		}
		set
		{
            ownerBuilding = value;
		}
	}

	// Use this for initialization
	public override void Start()
	{
		// Destroy(this) removes only this component, so the coin model stays in hostile levels but
		// can no longer be tapped.
		if (GameManager.Instance.CurrentLevel.IsHostile())
		{
			Destroy(this);
			return;
		}
		base.Start();
		Vector3 position = cachedTransform.position;
		
		Collider targetCollider = cachedCollider;
		if (targetCollider)
		{
			// Lifts the coin 1 unit plus the collider height above the object's position.
			position.y += 1.0f + targetCollider.bounds.size.y;
		}
		
		cachedTransform.position = position;
	}

	void Update()
	{
		// вращаем монетку
		cachedTransform.Rotate(0, 90 * Time.unscaledDeltaTime, 0);
	}
	
	void Awake()
	{
		SubscribeToFingerEvents();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		UnsubscribeFromFingerEvents();
	}

	private void SubscribeToFingerEvents()
	{
		onRelease += OnPointerUp;
	}

	private void UnsubscribeFromFingerEvents()
	{
		onRelease -= OnPointerUp;
	}

	private void OnPointerUp(TouchableObject sender)
	{
		if (ownerBuilding != null && gameObject != null)
		{
			int goldScore;

			if (!BuildingManager.Instance.AreGoldStoragesFull())
			{
				// RequestCollect supplies the amount, and AddGold's return value is what gets
				// shown and counted below.
				goldScore = GameManager.Instance.AddGold (ownerBuilding.RequestCollect (), false);
				AudioManager.sharedInstance.PlaySound("SFX/pick_up_money", false);
				StartCoroutine(MoveToProfile());
				Vector3 position = cachedTransform.position;
			
				if (particleResource)			
				{
					GameObject particle = Instantiate(particleResource, position, Quaternion.identity) as GameObject;
					particle.transform.localScale *= 2.0f;
					if (particle != null)
					{
						Destroy(particle, 2.0f);
					}
				}

				if (goldScore > 0)
				{
					GUIManager.Instance.ShowCollectMessage3D(goldScore, "gold_icon", position, new Color(237.0f/255.0f, 244.0f/255.0f, 34.0f/255.0f), string.Empty, true);
					MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, goldScore);
				}
			}
			else
			{
				string message = Language.Get("GOLD_STORAGE_FULL", "Sheet1");
				GUIManager.Instance.ShowImportantMessage(message);
			}
		}
	}

	private Vector3 LerpVector3(Vector3 a, Vector3 b, float t)
	{
		return (new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t)));
	}

	IEnumerator MoveToProfile()
	{
		bool completed = false;
		Vector3 screenStartPos = Camera.main.WorldToScreenPoint(this.cachedTransform.position);
		// Target point in screen pixels: x is the camera aspect times 50 (about 88.9 at 16:9), y
		// is 32 pixels below the top, and z of 8 is the depth used by ScreenToWorldPoint.
		Vector3 screenEndPos = new Vector3(Camera.main.aspect * 50, Camera.main.pixelHeight - 32, 8);
		float animLength = 0.35f;
		float delta = 1.0f;
		// 0.02 / 0.35 gives about 0.0571 per step, so delta passes zero after 18 steps. Because
		// Mathf.Lerp clamps t to 1, the coin then lands exactly on the target, the distance
		// becomes 0 and the loop ends.
		float deltaStep = (1.0f / animLength) * 0.02f;
		while (!completed)
		{
			delta -= deltaStep;
			Vector3 screenPos = Camera.main.WorldToScreenPoint(this.cachedTransform.position);
			screenPos = LerpVector3(screenStartPos, screenEndPos, 1.0f - delta);
			this.cachedTransform.position = Camera.main.ScreenToWorldPoint(screenPos);
			
			if (Vector3.Distance(screenEndPos, screenPos) < 1.0f)
			{
				completed = true;
			}
			yield return Yielders.Get(deltaStep);
		}
		
		if (particleResource)
		{
			Vector3 position = cachedTransform.position;
			GameObject particle = Instantiate(particleResource, position, Quaternion.identity) as GameObject;
			particle.transform.localScale *= 2.0f;
			if (particle != null && particle)
			{
			    Destroy(particle, 2.0f);
			}
		}
		
    	// Destroys the GameObject, not just this component, after the flight's particle burst.
    	Destroy(gameObject);
	}
}
