using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public partial class BuildingManager : MonoBehaviour
{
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
			// Never ends by itself: after a full pass it waits a frame and restarts from index 0
			// while the home level and conditions hold, otherwise it polls once per frame until they
			// hold again.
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
				this.current = null;
				this.state = 1;
				return true;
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
					if (!ReplayManager.Instance.IsReplaying())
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
