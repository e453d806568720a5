/*
 * Drives a tappable gold or rum bubble shown over a producing building. Setup picks the resource
 * type, subscribes to the matching GameManager change event and configures a tutorial hint, and
 * LateUpdate keeps the bubble above OwnerBuilding while it is set. A click goes to OnCollectGold
 * or OnCollectRum. Unless storage is full, these move the building's amount into the player's
 * totals, play effects, update mission stats and then run PutInCollection, which flies the icon
 * toward the HUD and destroys the object. OnDestroy removes the change handler that Setup added.
 */
using System;
using System.Collections;
using UnityEngine;

public class CollectResource : MonoBehaviour
{
	public GameObject goldParticleResource;

	public GameObject rumParticleResource;

	public UISprite image;

	public UISprite movedIcon;

	/// <summary>
	/// World units above the building's position at which the bubble is anchored; the default is
	/// 3.5.
	/// </summary>
	public float offset = 3.5f;

	private CollectibleType type;

	private Transform myTransform;

	private TweenScale tween;

	private Building ownerBuilding;

	public Building OwnerBuilding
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

	private void Start()
	{
		if (this.image)
		{
			NGUITools.SetActive(this.image.gameObject, true);
		}
		if (this.movedIcon)
		{
			NGUITools.SetActive(this.movedIcon.gameObject, false);
		}
		this.myTransform = base.transform;
	}

	private void LateUpdate()
	{
		if (this.OwnerBuilding != null)
		{
			Vector3 position = this.OwnerBuilding.cachedTransform.position;
			// Runs in LateUpdate so the projection uses the building position after Update calls
			// have run this frame; only x and y are kept, and z is forced to 0.
			Vector3 positionOnScreen = ToolKit.GetPositionOnScreen(position + Vector3.up * this.offset);
			this.myTransform.localPosition = new Vector3(positionOnScreen.x, positionOnScreen.y, 0f);
		}
	}

	/// <summary>
	/// Only the Gold and Rum types respond; any other type value makes a click do nothing.
	/// </summary>
	private void OnClick()
	{
		if (this.type == CollectibleType.Gold)
		{
			this.OnCollectGold();
		}
		else if (this.type == CollectibleType.Rum)
		{
			this.OnCollectRum();
		}
	}

	internal void OnCollectRum()
	{
		// Returns at once when the bubble has already been released from its building, which
		// PutInCollection does on the first collect, so a repeated click cannot collect twice.
		if (!(this.OwnerBuilding != null) || !(base.gameObject != null))
		{
			return;
		}
		// When storage is full nothing is collected and the bubble stays, so the player can tap
		// again later.
		if (!BuildingManager.Instance.AreRumStoragesFull())
		{
			HintElement component = base.gameObject.GetComponent<HintElement>();
			if (component != null)
			{
				component.StorageWasFull = false;
			}
			int num = 0;
			// The amount from RequestCollect is passed to AddRum, whose return value numA drives
			// the rewards below; any nonzero value it reports through num is added back to the
			// building's ItemAmount.
			int numA = GameManager.Instance.AddRum(this.OwnerBuilding.RequestCollect(), false, ref num);
			AudioManager.sharedInstance.PlaySound("SFX/collect_rum", false);
			if (this.rumParticleResource)
			{
				Vector3 position = this.OwnerBuilding.cachedTransform.position;
				// The particle effect spawns 5.1 units above the building, is parented to it so it
				// follows the building, and is destroyed after 2 seconds.
				position.y += 5.1f;
				GameObject gameObject2 = UnityEngine.Object.Instantiate(this.rumParticleResource, position, Quaternion.identity) as GameObject;
				if (gameObject2 != null)
				{
					gameObject2.transform.parent = this.OwnerBuilding.cachedTransform;
					UnityEngine.Object.Destroy(gameObject2, 2f);
				}
			}
			// Rewards, stats and the floating message fire only when something was added; a zero
			// result still plays the sound and particles and still sends the bubble away.
			if (numA > 0)
			{
				PirateEventCreator.CollectReward("RUM COLLECTED", 0, numA, 0, 0, 0);
				if (num != 0)
				{
					this.OwnerBuilding.Data.ItemAmount += num;
				}
				this.OwnerBuilding.UpdateData(true, false);
				// Called while OwnerBuilding is still set, so the message takes the 3D path at the
				// building position.
				this.SpawnCollectMessage(numA, "Grog_icon", new Color(0.91764706f, 0.39607844f, 0.039215688f));
				MissionManager.Instance.IncStat(MissionManager.StatsTypes.RUM_COLLECTED, numA);
				GUIManager.Instance.PlayHudAnimation("Stronghold_Rum_Collected");
			}
			// Started last: its first step, run at once, lets go of OwnerBuilding.
			base.StartCoroutine(this.PutInCollection());
		}
		else
		{
			this.ShowStorageFullMsg("RUM_STORAGE_FULL");
			GUIManager.Instance.PlayHudAnimation("Stronghold_Rum_Full");
			HintElement component2 = base.gameObject.GetComponent<HintElement>();
			if (component2 != null)
			{
				// StorageWasFull marks the failed attempt on the hint; a later successful collect
				// sets it back to false.
				component2.StorageWasFull = true;
			}
		}
	}

	internal void OnCollectGold()
	{
		if (!(this.OwnerBuilding != null) || !(base.gameObject != null))
		{
			return;
		}
		if (!BuildingManager.Instance.AreGoldStoragesFull())
		{
			HintElement component = base.gameObject.GetComponent<HintElement>();
			if (component != null)
			{
				component.StorageWasFull = false;
			}
			int num = 0;
			// Mirrors OnCollectRum for gold, except that the effect spawns 6.4 units up, is not
			// parented to the building and is doubled in scale.
			int numA = GameManager.Instance.AddGold(this.OwnerBuilding.RequestCollect(), false, ref num);
			AudioManager.sharedInstance.PlaySound("SFX/pick_up_money", false);
			if (this.goldParticleResource)
			{
				Vector3 position = this.OwnerBuilding.cachedTransform.position;
				position.y += 6.4f;
				GameObject gameObject2 = UnityEngine.Object.Instantiate(this.goldParticleResource, position, Quaternion.identity) as GameObject;
				gameObject2.transform.localScale *= 2f;
				if (gameObject2 != null)
				{
					UnityEngine.Object.Destroy(gameObject2, 2f);
				}
			}
			if (numA > 0)
			{
				PirateEventCreator.CollectReward("GOLD COLLECTED", numA, 0, 0, 0, 0);
				if (num != 0)
				{
					this.OwnerBuilding.Data.ItemAmount += num;
				}
				this.OwnerBuilding.UpdateData(true, false);
				this.SpawnCollectMessage(numA, "coin_icon", new Color(0.92941177f, 0.95686275f, 0.13333334f));
				MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, numA);
				GUIManager.Instance.PlayHudAnimation("Stronghold_Gold_Collected");
			}
			// Must come after UpdateData and SpawnCollectMessage, which both read OwnerBuilding
			// before the coroutine clears it.
			base.StartCoroutine(this.PutInCollection());
		}
		else
		{
			this.ShowStorageFullMsg("GOLD_STORAGE_FULL");
			GUIManager.Instance.PlayHudAnimation("Stronghold_Gold_Full");
			HintElement component2 = base.gameObject.GetComponent<HintElement>();
			if (component2 != null)
			{
				component2.StorageWasFull = true;
			}
		}
	}

	private void SpawnCollectMessage(int amount, string icon, Color color)
	{
		// Shows a 3D message at the building when one is set, otherwise a 2D message at this
		// object's x and y position.
		if (this.OwnerBuilding)
		{
			GUIManager.Instance.ShowCollectMessage3D(amount, icon, this.OwnerBuilding.cachedTransform.position, color, string.Empty, true);
		}
		else
		{
			Vector3 vector = this.myTransform.position;
			Vector3 vector2 = this.myTransform.position;
			GUIManager.Instance.ShowCollectMessage2D(amount, icon, new Vector2(vector.x, vector2.y), color, string.Empty, true);
		}
	}

	private void ShowStorageFullMsg(string id)
	{
		string text = Language.Get(id, "Sheet1");
		GUIManager.Instance.ShowImportantMessage(text);
	}

	/// <summary>
	/// Setup must run before the first click, since type decides both the click route and which
	/// change event OnDestroy unsubscribes from. The subscription and hint setup happen only when
	/// movedIcon is assigned, and an existing HintElement is reused instead of adding a second one.
	/// </summary>
	internal void Setup(CollectibleType t)
	{
		this.type = t;
		this.OnResourceChanged();
		if (this.movedIcon)
		{
			if (t == CollectibleType.Rum)
			{
				GameManager.onRumChanged = (Action)Delegate.Combine(GameManager.onRumChanged, new Action(this.OnResourceChanged));
				this.movedIcon.spriteName = "rum_icon";
				this.movedIcon.MakePixelPerfect();
				if (base.gameObject.GetComponent<HintElement>() == null)
				{
					HintElement hintElement = base.gameObject.AddComponent<HintElement>();
					if (hintElement != null)
					{
						hintElement.AssosiatedHint = TutorialsManager.Hint.CollectRum;
						hintElement.style = TutorialsManager.HintStyle.TAP;
						hintElement.offset = 80f;
					}
				}
				else
				{
					HintElement component = base.gameObject.GetComponent<HintElement>();
					component.AssosiatedHint = TutorialsManager.Hint.CollectRum;
					component.style = TutorialsManager.HintStyle.TAP;
					component.offset = 80f;
				}
			}
			else if (t == CollectibleType.Gold)
			{
				GameManager.onGoldChanged = (Action)Delegate.Combine(GameManager.onGoldChanged, new Action(this.OnResourceChanged));
				this.movedIcon.spriteName = "coin_icon";
				this.movedIcon.MakePixelPerfect();
				if (base.gameObject.GetComponent<HintElement>() == null)
				{
					HintElement hintElement2 = base.gameObject.AddComponent<HintElement>();
					if (hintElement2 != null)
					{
						hintElement2.AssosiatedHint = TutorialsManager.Hint.CollectGold;
						hintElement2.style = TutorialsManager.HintStyle.TAP;
						hintElement2.offset = 80f;
					}
				}
				else
				{
					HintElement component2 = base.gameObject.GetComponent<HintElement>();
					component2.AssosiatedHint = TutorialsManager.Hint.CollectGold;
					component2.style = TutorialsManager.HintStyle.TAP;
					component2.offset = 80f;
				}
			}
		}
	}

	private IEnumerator PutInCollection()
	{
		// Clearing the owner stops LateUpdate from pulling the bubble back over the building and
		// makes any further collect call return early.
		this.OwnerBuilding = null;
		if (this.image)
		{
			NGUITools.SetActive(this.image.gameObject, false);
		}
		if (this.movedIcon)
		{
			NGUITools.SetActive(this.movedIcon.gameObject, true);
		}
		Vector3 to;
		// The targets are fixed local coordinates: one for gold and one shared by every other
		// type.
		if (this.type == CollectibleType.Gold)
		{
			to = new Vector3(-958f, 700f, 0f);
		}
		else
		{
			to = new Vector3(-402f, 675f, 0f);
		}
		// The icon eases toward the target over 0.5 s, but the object is destroyed 0.35 s in.
		TweenPosition pos = TweenPosition.Begin(base.gameObject, 0.5f, to);
		if (pos)
		{
			pos.method = UITweener.Method.EaseInOut;
		}
		yield return new WaitForSeconds(0.35f);
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}

	private void OnResourceChanged()
	{
		// Without an image there is nothing to refresh, and the tween is not looked up.
		if (this.image == null)
		{
			return;
		}
		if (this.tween == null)
		{
			// The child TweenScale is found once and then cached.
			this.tween = base.GetComponentInChildren<TweenScale>();
		}
		string text = string.Empty;
		bool flag = false;
		if (this.type == CollectibleType.Rum)
		{
			text = "rum_collectable";
			// Example: with 800 rum held and 800 free space, the sprite becomes
			// rum_collectable_full and the pulse tween is disabled; with 799 held it stays
			// rum_collectable and the tween runs.
			if (GameManager.Instance.LocalPlayerRumAmount() >= GameManager.Instance.GetFreeRumSpace())
			{
				flag = true;
			}
		}
		else if (this.type == CollectibleType.Gold)
		{
			text = "gold_collectable";
			if (GameManager.Instance.LocalPlayerGoldAmount() >= GameManager.Instance.GetFreeGoldSpace())
			{
				flag = true;
			}
		}
		if (flag)
		{
			text += "_full";
		}
		this.image.spriteName = text;
		this.image.MakePixelPerfect();
		if (this.tween)
		{
			this.tween.enabled = !flag;
		}
	}

	private void OnDestroy()
	{
		if (this.type == CollectibleType.Rum)
		{
			if (GameManager.onRumChanged != null)
			{
				// Delegate.Remove matches by target and method, so a new Action wrapping the same
				// handler removes the one Setup added; removing a handler that was never added
				// leaves the delegate unchanged.
				GameManager.onRumChanged = (Action)Delegate.Remove(GameManager.onRumChanged, new Action(this.OnResourceChanged));
			}
		}
		else if (this.type == CollectibleType.Gold && GameManager.onGoldChanged != null)
		{
			GameManager.onGoldChanged = (Action)Delegate.Remove(GameManager.onGoldChanged, new Action(this.OnResourceChanged));
		}
	}
}
