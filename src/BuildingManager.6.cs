using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public partial class BuildingManager : MonoBehaviour
{
	/// <summary>
	/// Shows the cancel confirmation with the refund, which is half the price of the next level.
	/// Nothing is shown for a null or not upgrading building.
	/// </summary>
	internal void ShowCancelUpgradeDialog(Building building, Action<OkDialog> onConfirm)
	{
		if (building == null)
		{
			return;
		}
		if (building.Upgrading)
		{
			int gold;
			int rum;
			PriceData price = building.GetUpgradePriceToLevel(building.Level + 1);
			price.TryGetPrice(InGameCurrency.RUM, out rum);
			price.TryGetPrice(InGameCurrency.GOLD, out gold);
			// Integer division rounds down; a price of 1501 gold refunds 750.
			gold /= 2;
			rum /= 2;
			int freeGoldStorage = GameManager.Instance.fju() - GameManager.Instance.fjt();
			int freeRumStorage = GameManager.Instance.fkc() - GameManager.Instance.fkb();
			string message;
			// With no gold refund only the rum line is shown, even when the rum refund is also
			// zero.
			if (gold > 0)
			{
				message = Language.Get("UI_CONFIRM_CANCEL_MESSAGE", "Text").Replace("{X}", gold.ToString());
				if (rum > 0)
				{
					message += "\n";
					message += Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", rum.ToString());
				}
			}
			else
			{
				message = Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", rum.ToString());
			}
			// Adds a storage warning when a refund is larger than free storage (capacity minus
			// current amount); the dialog still opens.
			if (gold > freeGoldStorage || rum > freeRumStorage)
			{
				message = message + "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
			}
			GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"), message, Language.Get("UI_CONFIRM", "Text"), onConfirm, null, 4);
		}
	}

	/// <summary>
	/// Tutorial helper: for each currency where the price exceeds the player's amount, cgs is
	/// called with the full price, not the shortfall, and the reward is always logged with the full
	/// price values.
	/// </summary>
	internal void GrantMissingCurrency(eBuildingType type, int level)
	{
		PriceData price = GetPriceForLevel(type, level, true);
		int gold = 0;
		int rum = 0;
		int skulls = 0;
		int pearls = 0;
		if (price != null)
		{
			price.TryGetPrice(InGameCurrency.RUM, out rum);
			price.TryGetPrice(InGameCurrency.GOLD, out gold);
			price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
			price.TryGetPrice(InGameCurrency.PEARLS, out pearls);
		}
		if (gold > GameManager.Instance.fjt())
		{
			cgs(InGameCurrency.GOLD, gold);
		}
		if (rum > GameManager.Instance.fkb())
		{
			cgs(InGameCurrency.RUM, rum);
		}
		if (skulls > GameManager.Instance.fke())
		{
			cgs(InGameCurrency.SKULLS, skulls);
		}
		if (pearls > GameManager.Instance.fki())
		{
			cgs(InGameCurrency.PEARLS, pearls);
		}
		PirateEventCreator.CollectReward("Tutorial related", gold, rum, skulls, pearls, 0);
	}

	/// <summary>
	/// A type and level with no price data counts as affordable.
	/// </summary>
	internal bool CanAfford(eBuildingType type, int level)
	{
		PriceData price = GetPriceForLevel(type, level, true);
		if (price == null)
		{
			return true;
		}
		int gold = 0;
		int rum = 0;
		int skulls = 0;
		int pearls = 0;
		price.TryGetPrice(InGameCurrency.RUM, out rum);
		price.TryGetPrice(InGameCurrency.GOLD, out gold);
		price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
		price.TryGetPrice(InGameCurrency.PEARLS, out pearls);
		return gold <= GameManager.Instance.fjt() && rum <= GameManager.Instance.fkb() && skulls <= GameManager.Instance.fke() && pearls <= GameManager.Instance.fki();
	}

	/// <summary>
	/// Charges every currency in the price, then uses up one free token: a build token for level 1
	/// or below, an upgrade token above. Affordability is not checked here.
	/// </summary>
	internal void PayForBuilding(eBuildingType type, int level)
	{
		PriceData price = GetPriceForLevel(type, level, true);
		if (price != null)
		{
			int gold;
			int rum;
			int skulls;
			int pearls;
			price.TryGetPrice(InGameCurrency.RUM, out rum);
			price.TryGetPrice(InGameCurrency.GOLD, out gold);
			price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
			price.TryGetPrice(InGameCurrency.PEARLS, out pearls);
			SpendCurrency(InGameCurrency.GOLD, gold);
			SpendCurrency(InGameCurrency.RUM, rum);
			SpendCurrency(InGameCurrency.SKULLS, skulls);
			SpendCurrency(InGameCurrency.PEARLS, pearls);
		}
		if (level <= 1)
		{
			if (OffersManager.Instance.HasFreeBuildingToken(type))
			{
				OffersManager.Instance.RemoveFreeBuildingToken(type);
			}
		}
		else if (level > 1 && OffersManager.Instance.HasBuildingUpgradeToken(type))
		{
			OffersManager.Instance.RemoveFreeBuildingUpgradeToken(type);
		}
	}

	/// <summary>
	/// Zero or negative amounts are ignored so no currency is ever added by spending. SPECIAL costs
	/// nothing here.
	/// </summary>
	private void SpendCurrency(InGameCurrency currency, int amount)
	{
		switch (currency)
		{
		case InGameCurrency.GOLD:
			if (amount > 0)
			{
				GameManager.Instance.fjs(amount);
			}
			break;
		case InGameCurrency.RUM:
			if (amount > 0)
			{
				GameManager.Instance.fka(amount);
			}
			break;
		case InGameCurrency.SKULLS:
			if (amount > 0)
			{
				GameManager gameManager = GameManager.Instance;
				// Skulls are set to current minus amount rather than spent by a call, so the
				// result can go below zero.
				gameManager.fkf(gameManager.fke() - amount);
			}
			break;
		case InGameCurrency.PEARLS:
			if (amount > 0)
			{
				GameManager.Instance.fkj(amount, GameManager.lw.BUILDING);
			}
			break;
		case InGameCurrency.SPECIAL:
			break;
		}
	}

	/// <summary>
	/// Prompts for missing resources but charges nothing. Gold and rum take precedence: skulls are
	/// only checked when the price has neither.
	/// </summary>
	internal IEnumerator TryPayForBuild(eBuildingType type, int level)
	{
		string note = string.Empty;
		PriceData price = BuildingManager.Instance.GetPriceForLevel(type, level, true);
		int gold = 0;
		int rum = 0;
		int skulls = 0;
		if (price != null)
		{
			price.TryGetPrice(InGameCurrency.RUM, out rum);
			price.TryGetPrice(InGameCurrency.GOLD, out gold);
			price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
		}
		if (gold > 0 || rum > 0)
		{
			if (!BuildingManager.Instance.CanAfford(type, level))
			{
				int playerGold = GameManager.Instance.fjt();
				int playerRum = GameManager.Instance.fkb();
				// Shortfalls are passed per currency; one of them can be zero or negative when
				// only the other is short.
				UIPanel panelGold = GUIManager.Instance.ShowNotEnoughResourcesDialog(gold - playerGold, rum - playerRum);
				while (GUIManager.Instance.NotEnoughDialogOpen)
				{
					yield return null;
				}
				// The dialog panel is destroyed here once it reports closed.
				if (panelGold)
				{
					UnityEngine.Object.Destroy(panelGold.gameObject);
				}
			}
		}
		else
		{
			int playerSkulls = GameManager.Instance.fke();
			if (skulls > playerSkulls)
			{
				UIPanel panelSkulls = GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - playerSkulls);
				while (GUIManager.Instance.NotEnoughDialogOpen)
				{
					yield return null;
				}
				if (panelSkulls)
				{
					UnityEngine.Object.Destroy(panelSkulls.gameObject);
				}
				// Skulls are re-read after the dialog, which may have added some, before showing
				// the shortage note.
				playerSkulls = GameManager.Instance.fke();
				if (skulls > playerSkulls)
				{
					note = Language.Get("NOT_ENOUGH_SKULLS_01", "Sheet1");
				}
			}
		}
		if (note.Length > 0)
		{
			GUIManager.Instance.ShowImportantMessage(note);
		}
	}

	private sealed class ShowUpgradeIndicatorsIterator : IDisposable, IEnumerator, IEnumerator<object>
	{
		internal int index;

		internal Building building;

		internal int state;

		internal object current;

		object IEnumerator<object>.Current
		{
			get
			{
				return this.current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.current;
			}
		}

		private static bool CanShowIndicators()
		{
			return GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.HOME && Building.AllInstances.Count != 0 && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU;
		}

		public bool MoveNext()
		{
			// Coroutine state machine; state is cleared to -1 before each step, so an exception or
			// a Dispose leaves it finished. State 1 waits a frame for conditions, state 2 resumes
			// after one building was handled.
			int resumeState = this.state;
			this.state = -1;
			if (resumeState == 2)
			{
				// Resuming after a yield on a building: advance past it so each building gets one
				// indicator per frame.
				this.index++;
			}
			else if (resumeState == 0 || resumeState == 1)
			{
				if (!CanShowIndicators())
				{
					this.current = null;
					this.state = 1;
					return true;
				}
				this.index = 0;
			}
			else
			{
				return false;
			}
			// Never ends by itself: after a full pass it restarts from index 0 while the home
			// level and conditions hold, otherwise it polls once per frame until they hold again.
			while (true)
			{
				// Count is re-read every step because buildings can be added or removed between
				// frames; null entries are skipped without yielding.
				while (this.index < Building.AllInstances.Count)
				{
					this.building = Building.AllInstances[this.index];
					if (this.building != null)
					{
						this.building.ShowUpgradeIndicator();
						this.current = null;
						this.state = 2;
						return true;
					}
					this.index++;
				}
				if (!CanShowIndicators())
				{
					this.current = null;
					this.state = 1;
					return true;
				}
				this.index = 0;
			}
		}

		[DebuggerHidden]
		public void Dispose()
		{
			this.state = -1;
		}

		[DebuggerHidden]
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class LoadBuildingsIterator : IDisposable, IEnumerator, IEnumerator<object>
	{
		internal JSONObject buildingsJson;

		internal int state;

		internal object current;

		internal BuildingManager owner;

		object IEnumerator<object>.Current
		{
			get
			{
				return this.current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.current;
			}
		}

		public bool MoveNext()
		{
			int resumeState = this.state;
			this.state = -1;
			// Waits one frame at a time until the owner's cdi flag is set, then falls through into
			// the mission wait without yielding in between.
			if (resumeState == 0 || resumeState == 1)
			{
				if (!this.owner.cdi)
				{
					this.current = null;
					this.state = 1;
					return true;
				}
				resumeState = 2;
			}
			if (resumeState == 2)
			{
				this.current = null;
				// Polls each frame until raid camp missions exist, then yields two more empty
				// frames before loading.
				if (MissionManager.Instance.RaidCampMissions == null)
				{
					this.state = 2;
					return true;
				}
				this.state = 3;
				return true;
			}
			if (resumeState == 3)
			{
				this.current = null;
				this.state = 4;
				return true;
			}
			if (resumeState == 4)
			{
				this.current = null;
				this.state = 5;
				return true;
			}
			if (resumeState == 5)
			{
				// The list is cleared before cfy fills it, so a reload never keeps entries from an
				// earlier load.
				this.owner.dataList.Clear();
				this.owner.cfy(ref this.owner.dataList, this.buildingsJson);
				// Storages are invalidated after the new data is parsed so capacities are
				// recomputed from the loaded buildings.
				this.owner.InvalidateStorages();
				this.owner.cfk(true);
			}
			return false;
		}

		[DebuggerHidden]
		public void Dispose()
		{
			this.state = -1;
		}

		[DebuggerHidden]
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class PreloadAllBuildingsIterator : IDisposable, IEnumerator, IEnumerator<object>
	{
		internal List<BuildingData> oldBuildingDatas;

		internal List<AsyncOperation> loadingOperations;

		internal int state;

		internal object current;

		internal BuildingManager owner;

		object IEnumerator<object>.Current
		{
			get
			{
				return this.current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.current;
			}
		}

		public bool MoveNext()
		{
			int resumeState = this.state;
			this.state = -1;
			if (resumeState == 0 || resumeState == 1)
			{
				if (!this.owner.cex())
				{
					this.current = null;
					this.state = 1;
					return true;
				}
				// Every preload is started in the same frame; only non-null operations are
				// tracked, so types that give no operation are not waited on.
				this.loadingOperations = new List<AsyncOperation>(this.oldBuildingDatas.Count);
				for (int i = 0; i < this.oldBuildingDatas.Count; i++)
				{
					BuildingData data = this.oldBuildingDatas[i];
					if (data != null)
					{
						AsyncOperation op = this.owner.PreloadBuilding(data.Type);
						if (op != null)
						{
							this.loadingOperations.Add(op);
						}
					}
				}
				this.current = null;
				this.state = 2;
				return true;
			}
			if (resumeState == 2 || resumeState == 3)
			{
				if (this.loadingOperations.Count > 0)
				{
					// Walks backwards so RemoveAt does not shift entries still to be checked.
					for (int j = this.loadingOperations.Count - 1; j >= 0; j--)
					{
						AsyncOperation op = this.loadingOperations[j];
						if (op.isDone)
						{
							this.loadingOperations.RemoveAt(j);
						}
					}
					// Yields even on the pass that empties the list; the iterator ends on the next
					// step when the count is zero.
					this.current = null;
					this.state = 3;
					return true;
				}
			}
			return false;
		}

		[DebuggerHidden]
		public void Dispose()
		{
			this.state = -1;
		}

		[DebuggerHidden]
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class ReplaceSceneBuildingsIterator : IDisposable, IEnumerator, IEnumerator<object>
	{
		internal int state;

		internal object current;

		internal BuildingManager owner;

		object IEnumerator<object>.Current
		{
			get
			{
				return this.current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.current;
			}
		}

		public bool MoveNext()
		{
			int resumeState = this.state;
			this.state = -1;
			if (resumeState == 0 || resumeState == 1)
			{
				// A missing LevelLoader counts as done; only a present but unfinished loader
				// delays the swap.
				if (LevelLoader.instance && !LevelLoader.instance.done)
				{
					this.current = null;
					this.state = 1;
					return true;
				}
				resumeState = 2;
			}
			if (resumeState == 2)
			{
				this.current = null;
				if (this.owner.optimizerRunning)
				{
					this.state = 2;
					return true;
				}
				this.state = 3;
				return true;
			}
			if (resumeState == 3)
			{
				this.current = null;
				this.state = 4;
				return true;
			}
			if (resumeState == 4)
			{
				this.current = null;
				this.state = 5;
				return true;
			}
			if (resumeState == 5)
			{
				if (TutorialBuildings.instance)
				{
					TutorialBuildings.instance.Init();
				}
				Building[] buildings = UnityEngine.Object.FindObjectsOfType<Building>();
				for (int i = 0; i < buildings.Length; i++)
				{
					Building b = buildings[i];
					// During replay the placeholders are only destroyed, not rebuilt through cgc.
					if (!ReplayManager.Instance.klx())
					{
						this.owner.cgc(b.buildingType, b.evilLevel, b.transform.position, b.transform.rotation, b.transform.localScale, b.buildingClass, b.LoadFromAssetBundle);
					}
					// DestroyImmediate removes the placeholder in this frame so it is not in the
					// scene alongside its replacement.
					UnityEngine.Object.DestroyImmediate(b.gameObject);
				}
				this.owner.cfz(true);
			}
			return false;
		}

		[DebuggerHidden]
		public void Dispose()
		{
			this.state = -1;
		}

		[DebuggerHidden]
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed class SetupPvPBuildingsIterator : IDisposable, IEnumerator, IEnumerator<object>
	{
		internal JSONObject buildingsJson;

		internal List<BuildingData> oldBuildingDatas;

		internal int state;

		internal object current;

		internal BuildingManager owner;

		object IEnumerator<object>.Current
		{
			get
			{
				return this.current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.current;
			}
		}

		public bool MoveNext()
		{
			int resumeState = this.state;
			this.state = -1;
			if (resumeState == 0)
			{
				// With no buildings JSON the loaded callback still fires with true, so listeners
				// are not left waiting.
				if (this.buildingsJson == null || this.buildingsJson.type == JSONObject.Type.NULL)
				{
					if (BuildingManager.onBuildingsLoaded != null)
					{
						BuildingManager.onBuildingsLoaded(true);
					}
					return false;
				}
				resumeState = 1;
			}
			switch (resumeState)
			{
			case 1:
				this.current = null;
				// Waits frame by frame until blockers arrive, then yields two extra empty frames.
				if (BlockerManager.Instance.BlockersReceived)
				{
					this.state = 2;
					return true;
				}
				this.state = 1;
				return true;
			case 2:
				this.current = null;
				this.state = 3;
				return true;
			case 3:
				this.current = null;
				this.state = 4;
				return true;
			case 4:
				// Setup stops here without the loaded callback or hiding the loading screen if the
				// level is gone or is not an enemy stronghold.
				if (GameManager.Instance.CurrentLevel == null)
				{
					return false;
				}
				if (GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
				{
					return false;
				}
				this.oldBuildingDatas = new List<BuildingData>();
				this.owner.cfy(ref this.oldBuildingDatas, this.buildingsJson);
				// Yielding the started coroutine makes this iterator resume only after cfh has
				// finished with all buildings.
				this.current = this.owner.StartCoroutine(this.owner.cfh(this.oldBuildingDatas));
				this.state = 5;
				return true;
			case 5:
				// Every building in AllInstances is marked enemy after instantiation, including
				// any that existed before.
				foreach (Building b in Building.AllInstances)
				{
					b.SetEnemy();
				}
				this.owner.cfr(true);
				this.current = null;
				this.state = 6;
				return true;
			case 6:
				// Wall connections are updated one frame after cfr, then the loading screen is
				// hidden.
				BuildingWallCorner.UpdateAllConnections();
				GUIManager.Instance.HideLoadingScreen();
				return false;
			default:
				return false;
			}
		}

		[DebuggerHidden]
		public void Dispose()
		{
			this.state = -1;
		}

		[DebuggerHidden]
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed partial class InstantiateBuildingsIterator : IDisposable, IEnumerator, IEnumerator<object>
	{
		internal List<BuildingData> buildingDatas;

		internal bool flag;

		internal int index;

		internal BuildingData data;

		internal Vector3 position;

		internal Quaternion rotation;

		internal Vector3 scale;

		internal GameObject buildingObject;

		internal Building building;

		internal LevelType levelType;

		internal int state;

		internal object current;

		internal List<BuildingData> initialBuildingDatas;

		internal BuildingManager owner;

		object IEnumerator<object>.Current
		{
			get
			{
				return this.current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.current;
			}
		}
	}
}
