/*
 * Makes a spinning rum pickup above a distillery that the player collects by touch. Awake
 * subscribes OnTouchRelease to the release event and OnDestroy removes it. On release, if rum
 * storage has room, the building's amount goes to the player and PutInCollection moves the pickup
 * across the screen before destroying it. On hostile levels the component removes itself in Start.
 */
using System;
using System.Collections;
using UnityEngine;

public class CollectRum : TouchableObject
{
	private BuildingDistillery ownerBuilding;

	public GameObject particleResource;

	public BuildingDistillery OwnerBuilding
	{
		get
		{
			return this.ownerBuilding;
		}
		set
		{
			this.ownerBuilding = value;
		}
	}

	public override void Start()
	{
		if (GameManager.Instance.CurrentLevel.IsHostile())
		{
			// Only this component is destroyed, not its GameObject, and base.Start is skipped.
			UnityEngine.Object.Destroy(this);
			return;
		}
		base.Start();
		if (base.gameObject != null)
		{
			Vector3 position = base.gameObject.transform.position;
			// Lifts the object by 2 units plus its collider height and scales it up by half; this
			// needs a Collider on the same object.
			position.y += 2f + base.gameObject.GetComponent<Collider>().bounds.size.y;
			base.gameObject.transform.position = position;
			base.gameObject.transform.localScale *= 1.5f;
		}
	}

	private void Update()
	{
		if (base.gameObject != null)
		{
			// Spins 90 degrees per second about the vertical axis, independent of frame rate.
			base.gameObject.transform.Rotate(0f, 90f * Time.deltaTime, 0f);
		}
	}

	private void Awake()
	{
		this.SubscribeOnEvents();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		this.UnSubscribeOnEvents();
	}

	private void SubscribeOnEvents()
	{
		this.onRelease = (Action<TouchableObject>)Delegate.Combine(this.onRelease, new Action<TouchableObject>(this.OnTouchRelease));
	}

	private void UnSubscribeOnEvents()
	{
		this.onRelease = (Action<TouchableObject>)Delegate.Remove(this.onRelease, new Action<TouchableObject>(this.OnTouchRelease));
	}

	private void OnTouchRelease(TouchableObject elem)
	{
		if (this.ownerBuilding != null && base.gameObject != null)
		{
			if (!BuildingManager.Instance.AreRumStoragesFull())
			{
				int num = GameManager.Instance.AddRum(this.ownerBuilding.RequestCollect(), false);
				// StartCoroutine runs the first animation step immediately, so the particles below
				// spawn at the already-moved position.
				base.StartCoroutine(this.PutInCollection());
				AudioManager.sharedInstance.PlaySound("SFX/collect_rum", false);
				GameObject gameObject = null;
				if (this.particleResource)
				{
					Vector3 position = base.gameObject.transform.position;
					gameObject = (UnityEngine.Object.Instantiate(this.particleResource, position, Quaternion.identity) as GameObject);
					if (gameObject != null && gameObject)
					{
						UnityEngine.Object.Destroy(gameObject, 2f);
					}
				}
				if (num > 0)
				{
					GUIManager.Instance.ShowCollectMessage3D(num, "Grog_icon", this.cachedTransform.position, new Color(0.91764706f, 0.39607844f, 0.039215688f), string.Empty, true);
					MissionManager.Instance.IncStat(MissionManager.StatsTypes.RUM_COLLECTED, num);
				}
			}
			else
			{
				string text = Language.Get("RUM_STORAGE_FULL", "Sheet1");
				GUIManager.Instance.ShowImportantMessage(text);
			}
		}
	}

	private Vector3 LerpVector3(Vector3 A, Vector3 B, float q)
	{
		return new Vector3(Mathf.Lerp(A.x, B.x, q), Mathf.Lerp(A.y, B.y, q), Mathf.Lerp(A.z, B.z, q));
	}

	private IEnumerator PutInCollection()
	{
		bool isDone = false;
		Vector3 A = Camera.main.WorldToScreenPoint(base.transform.position);
		// The target is a screen point 32 pixels below the top edge, with x scaled by the camera
		// aspect ratio, at depth 8 from the camera.
		Vector3 B = new Vector3(Camera.main.aspect * 400f, (float)(Camera.main.pixelHeight - 32), 8f);
		float time = 0.35f;
		float q = 1f;
		float step = 0.02f;
		Vector3 tempW;
		while (!isDone)
		{
			// Each 0.02 s step raises the fraction 1-q by 0.02/0.35, about 0.057; Mathf.Lerp
			// clamps at 1, so by the 18th step the point sits exactly on B and the loop ends.
			q -= step / time;
			tempW = Camera.main.WorldToScreenPoint(base.transform.position);
			tempW = this.LerpVector3(A, B, 1f - q);
			base.transform.position = Camera.main.ScreenToWorldPoint(tempW);
			if (Vector3.Distance(B, tempW) < 1f)
			{
				isDone = true;
			}
			yield return Yielders.Get(step);
		}
		if (this.particleResource)
		{
			Vector3 vP = base.gameObject.transform.position;
			GameObject particles = UnityEngine.Object.Instantiate(this.particleResource, vP, Quaternion.identity) as GameObject;
			if (particles != null && particles)
			{
				UnityEngine.Object.Destroy(particles, 2f);
			}
		}
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}
}
