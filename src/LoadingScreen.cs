/*
 * Drives a single loading screen: it tracks named loading steps, turns their progress into a
 * weighted progress bar and reports each step's timing to DeltaDNA. Callers, or the coroutines
 * that track network and asset-bundle requests, go through Begin, UpdateProgress and Finish. These
 * edit the shared status list by name and then call Refresh to redraw the bars. Finish and Show
 * queue analytics events in pendingEvents, and Update sends them once the SDK is ready and a
 * player id exists. Show toggles visibility through the widget alpha and, on hide, logs a summary
 * and clears every step.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;

public class LoadingScreen : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake and cleared only when that instance is destroyed; the
	/// tracking coroutines stop looping once it is null.
	/// </summary>
	public static LoadingScreen instance;

	/// <summary>
	/// One named loading step; progress runs from 0 to 1 and progressValue is its weight in the
	/// overall bar, so a weight-3 step moves the bar three times as far as a weight-1 step.
	/// </summary>
	public class PendingObject
	{
		public enum ObjectType
		{
			NONE,
			NETWORK_REQUEST,
			ASSETBUNDLE
		}

		public string name;
		public PendingObject.ObjectType type;
		/// <summary>
		/// Both times are Time.realtimeSinceStartup seconds; startTime is set by Begin and endTime
		/// only by Finish, so each stays 0 until then.
		/// </summary>
		public float startTime;
		public float endTime;
		public float progress;
		public float progressValue = 1f;

		public bool finished
		{
			get
			{
				return this.progress >= 1f;
			}
		}

		public PendingObject(string _name, PendingObject.ObjectType _type, float _progressValue = 1f)
		{
			this.name = _name;
			this.type = _type;
			this.progress = 0f;
			this.startTime = 0f;
			this.endTime = 0f;
			this.progressValue = _progressValue;
		}

		private static StringBuilder sb = new StringBuilder();

		public override string ToString()
		{
			LoadingScreen.PendingObject.sb.Length = 0;
			// An unfinished step reports its running time so far; a finished one reports endTime
			// minus startTime, e.g. started at 3.00 and ended at 5.50 gives 2.50.
			float num = (!this.finished) ? (Time.realtimeSinceStartup - this.startTime) : (this.endTime - this.startTime);
			LoadingScreen.PendingObject.sb.Append(this.name);
			LoadingScreen.PendingObject.sb.Append(" type: ").Append(this.type.ToString());
			LoadingScreen.PendingObject.sb.Append(" progress: ").Append(this.progress.ToString("0.00"));
			LoadingScreen.PendingObject.sb.Append(" start: ").Append(this.startTime.ToString("0.00"));
			LoadingScreen.PendingObject.sb.Append(" end: ").Append(this.endTime.ToString("0.00"));
			LoadingScreen.PendingObject.sb.Append(" duration: ").Append(num.ToString("0.00"));
			return LoadingScreen.PendingObject.sb.ToString();
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (this._cachedTransform == null)
			{
				this._cachedTransform = (base.transform as Transform);
			}
			return this._cachedTransform;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (this._cachedGameObject == null)
			{
				this._cachedGameObject = base.gameObject;
			}
			return this._cachedGameObject;
		}
	}

	/// <summary>
	/// Linear search by exact name that returns the first match or null, so step names act as
	/// unique keys across Begin, UpdateProgress and Finish.
	/// </summary>
	private LoadingScreen.PendingObject FindPending(string name)
	{
		int i = 0;
		int count = this.status.Count;
		while (i < count)
		{
			LoadingScreen.PendingObject pendingObject = this.status[i];
			if (!(pendingObject.name != name))
			{
				return pendingObject;
			}
			i++;
		}
		return null;
	}

	internal void TrackNetworkRequest(string name, int requestId, float progressValue)
	{
		// The coroutine runs on this MonoBehaviour, so tracking stops if this GameObject is
		// destroyed or deactivated.
		base.StartCoroutine(this.RunNetworkRequestTillDone(name, requestId, progressValue));
	}

	private IEnumerator RunNetworkRequestTillDone(string name, int requestId, float progressValue)
	{
		float lastProgress = 0f;
		// Registering right away makes the bar count this step's weight while the request is still
		// waiting.
		this.Begin(name, LoadingScreen.PendingObject.ObjectType.NETWORK_REQUEST, progressValue);
		bool begun = false;
		// Ends when the id is negative, the screen is gone, progress reached 1, or the manager no
		// longer returns the request; Finish then runs and marks the step complete in every case.
		while (requestId > -1 && LoadingScreen.instance && lastProgress < 1f)
		{
			var message = NetworkManager.Instance.GetNetworkRequest(requestId);
			if (message == null)
			{
				break;
			}
			if (message.HasContact())
			{
				if (!begun)
				{
					begun = true;
					// The second Begin on first contact restarts progress and startTime, so the
					// reported duration is measured from contact, not from when tracking began.
					this.Begin(name, LoadingScreen.PendingObject.ObjectType.NETWORK_REQUEST, progressValue);
				}
				float progress = message.GetDownloadUploadStatus();
				if (progress != lastProgress)
				{
					// A value of 1 or more finishes the step inside UpdateProgress and ends the
					// loop; the Finish after the loop then returns early.
					this.UpdateProgress(name, progress);
					lastProgress = progress;
				}
			}
			yield return null;
		}
		this.Finish(name);
	}

	internal void TrackAssetBundleRequest(string name, AssetBundleRequest request, float progressValue)
	{
		base.StartCoroutine(this.PreloadComplete(name, request, progressValue));
	}

	private IEnumerator PreloadComplete(string name, AssetBundleRequest request, float progressValue)
	{
		float lastProgress = 0f;
		this.Begin(name, LoadingScreen.PendingObject.ObjectType.ASSETBUNDLE, progressValue);
		bool begun = false;
		// Loops until the bundle is loaded, progress reaches 1, the request is null or the screen
		// is gone.
		while (request != null && request.Bundle == null && lastProgress < 1f && request.GetProgress() < 1f && LoadingScreen.instance)
		{
			if (!begun)
			{
				begun = true;
				// Re-running Begin on the first pass restarts startTime, as in
				// RunNetworkRequestTillDone.
				this.Begin(name, LoadingScreen.PendingObject.ObjectType.ASSETBUNDLE, progressValue);
			}
			float progress = request.GetProgress();
			if (progress != lastProgress)
			{
				this.UpdateProgress(name, progress);
				lastProgress = progress;
			}
			yield return null;
		}
		this.Finish(name);
	}

	public void Begin(string name, float _progressValue = 1f)
	{
		this.Begin(name, LoadingScreen.PendingObject.ObjectType.NONE, _progressValue);
	}

	/// <summary>
	/// An existing step with this name keeps its original type and weight; only its progress
	/// returns to 0 and its start time restarts, so Begin also rewinds a finished step.
	/// </summary>
	public void Begin(string name, LoadingScreen.PendingObject.ObjectType _type, float _progressValue = 1f)
	{
		LoadingScreen.PendingObject pendingObject = this.FindPending(name);
		if (pendingObject == null)
		{
			pendingObject = new LoadingScreen.PendingObject(name, _type, _progressValue);
			this.status.Add(pendingObject);
		}
		if(pendingObject != null)
		{
			pendingObject.progress = 0f;
			pendingObject.startTime = Time.realtimeSinceStartup;
		}
		this.Refresh(true);
	}

	public void UpdateProgress(string name, float _progress)
	{
		// Values of 1 or more always go through Finish so the step gets timed and reported; an
		// unknown name is ignored, but the bars are still redrawn.
		if (_progress >= 1f)
		{
			this.Finish(name);
			return;
		}
		LoadingScreen.PendingObject pendingObject = this.FindPending(name);
		if (pendingObject != null)
		{
			pendingObject.progress = _progress;
		}
		this.Refresh(false);
	}

	public void Finish(string name)
	{
		LoadingScreen.PendingObject pendingObject = this.FindPending(name);
		if (pendingObject == null)
		{
			return;
		}
		// Each step is reported once: a second Finish on a completed step does nothing until Begin
		// resets it.
		if (pendingObject.progress >= 1f)
			return;
		pendingObject.progress = 1f;
		pendingObject.endTime = Time.realtimeSinceStartup;
		float num = Mathf.Max(0f, pendingObject.endTime - pendingObject.startTime);
		// Durations and times are rounded to whole seconds, e.g. 2.6 s becomes 3; the event is
		// only queued here and sent later by Update.
		EventBuilder eventBuilder = new EventBuilder();
		eventBuilder.AddParam("loadingStepName", pendingObject.name);
		eventBuilder.AddParam("loadingStepDuration", Mathf.RoundToInt(num));
		eventBuilder.AddParam("loadingStepStartTime", Mathf.RoundToInt(pendingObject.startTime));
		eventBuilder.AddParam("loadingStepEndTime", Mathf.RoundToInt(pendingObject.endTime));
		eventBuilder.AddParam("loadingStepFirstRun", GUIManager.Instance._firstRun);
		eventBuilder.AddParam("totalTimeSinceStartup", Time.realtimeSinceStartup);
		eventBuilder.AddParam("clientVersion", (!Singleton<DDNA>.Instance) ? "null" : Singleton<DDNA>.Instance.ClientVersion);
		eventBuilder.AddParam("sessionCount", EventManager.Instance.SessionCount);
		eventBuilder.AddParam("loadingPoint", PirateEventCreator.LevelLoadingPoint.ToString());
		eventBuilder.AddParam("network_type", PirateEventCreator.NetworkType());
		eventBuilder.AddParam("missionName", (PirateEventCreator.LevelLoadingPoint != PirateEventCreator.LoadingPoint.START) ? PirateEventCreator.PreviousLevelName : "PLAYER STRONGHOLD");
		this.pendingEvents.Add(eventBuilder);
		this.Refresh(true);
	}

	public void Refresh(bool force = false)
	{
		if (this.progressBar)
		{
			// The first pass sums the weights of all steps, and separately those of asset-bundle
			// steps.
			float total = 0f;
			float bundleTotal = 0f;
			for (int i = 0; i < this.status.Count; i++)
			{
				LoadingScreen.PendingObject pendingObject = this.status[i];
				total += pendingObject.progressValue;
				if (pendingObject.type == LoadingScreen.PendingObject.ObjectType.ASSETBUNDLE)
				{
					bundleTotal += pendingObject.progressValue;
				}
			}
			// The total never drops below 20, so a few light steps cannot fill the bar: two
			// weight-1 steps with one done give 1 / 20 = 5%, not 50%.
			total = Mathf.Max(20f, total);
			float done = 0f;
			float bundleDone = 0f;
			for (int j = 0; j < this.status.Count; j++)
			{
				LoadingScreen.PendingObject pendingObject2 = this.status[j];
				done += pendingObject2.progress * pendingObject2.progressValue;
				if (pendingObject2.type == LoadingScreen.PendingObject.ObjectType.ASSETBUNDLE)
				{
					bundleDone += pendingObject2.progress * pendingObject2.progressValue;
				}
			}
			float progress = (total <= 0f) ? 0f : (done / total);
			// While the screen is up, the shown value only rises; Show resets it to 0 whenever
			// visibility changes.
			this.displayedProgress = Mathf.Max(this.displayedProgress, progress);
			this.progressBar.value = this.displayedProgress;
			if (this.progressLabel)
			{
				this.progressLabel.text = Mathf.FloorToInt(this.displayedProgress * 100f) + "%";
			}
			// With no asset-bundle steps this is 1, which hides the secondary bar; bundles of
			// weight 2 and 2 at progress 0.5 and 1 give 3 / 4 = 75%.
			float bundleProgress = (bundleTotal <= 0f) ? 1f : (bundleDone / bundleTotal);
			if (bundleProgress < 1f)
			{
				if (this.secondaryProgressBar)
				{
					// Like the main bar, the secondary bar never moves backwards.
					this.secondaryProgressBar.value = Mathf.Max(this.secondaryProgressBar.value, bundleProgress);
				}
				if (this.secondaryProgressLabel)
				{
					this.secondaryProgressLabel.text = Mathf.FloorToInt(bundleProgress * 100f) + "%";
				}
				if (this.secondaryProgressBar && !NGUITools.GetActive(this.secondaryProgressBar))
				{
					NGUITools.SetActive(this.secondaryProgressBar.gameObject, true);
				}
			}
			else if (this.secondaryProgressBar && NGUITools.GetActive(this.secondaryProgressBar))
			{
				NGUITools.SetActive(this.secondaryProgressBar.gameObject, false);
				if (this.tipLabel)
				{
					// Emptying the tip makes UpdateTip pick a fresh tip on the next frame instead
					// of keeping the download message.
					this.tipLabel.text = string.Empty;
				}
			}
		}
	}

	private void Update()
	{
		// Events wait until DeltaDNA is initialised and the player id is known; until then Finish
		// and Show keep adding to the queue.
		if (Singleton<DDNA>.Instance && Singleton<DDNA>.Instance.IsInitialised && GameManager.Instance && !string.IsNullOrEmpty(GameManager.Instance.GetPlayerId()) && this.pendingEvents.Count > 0)
		{
			for (int i = 0; i < this.pendingEvents.Count; i++)
			{
				Singleton<DDNA>.Instance.RecordEvent("loadingScreenStep", this.pendingEvents[i]);
			}
			this.pendingEvents.Clear();
			// An upload is only started when none is already running.
			if (!Singleton<DDNA>.Instance.IsUploading)
				Singleton<DDNA>.Instance.Upload();
		}
		this.UpdateTip();
	}
	public void UpdateTip()
	{
		
		if (this.tipLabel == null)
		{
			return;
		}
		else if (NGUITools.GetActive(this.secondaryProgressBar))
		{
			// While the secondary bar is shown, the tip is replaced by the download message on
			// every frame.
			this.tipLabel.text = Language.Get("DOWNLOADING_ASSETS", "Tips");
			return;
		}
		else if (!string.IsNullOrEmpty(this.tipLabel.text) && this.nextTipTime > Time.realtimeSinceStartup)
		{
			return;
		}
		// A tip stays up for 10 seconds; an empty label forces a new one at once.
		this.nextTipTime = Time.realtimeSinceStartup + 10f;
		int limit = 0;
		int num = (GameManager.Instance != null && GameManager.Instance.GetPlayerLevel() >= 3) ? 46 : 20;
		// Random.Range with int arguments excludes the upper bound, so the tip number is 1 to 20,
		// or 1 to 46 from player level 3; 7 gives the key LOADING_SCREEN_TIP_07.
		int value = UnityEngine.Random.Range(limit, num) + 1;
		this.tipLabel.text = Language.Get("LOADING_SCREEN_TIP_" + value.ToString("00"), "Tips");
	}

	private IEnumerator Start()
	{
		if (!this.initialized)
		{
			this.Initialize();
		}
		// Waits a frame at a time until NetworkManager exists, because the version text needs its
		// client version.
		while (!NetworkManager.Instance)
		{
			yield return null;
		}
		this.UpdateTip();
		if (this.versionNumber)
			this.versionNumber.text = Language.Get("VERSION_TEXT", "Text").Replace("{X}", NetworkManager.Instance.GetClientVersion());
	}

	private void Awake()
	{
		// A second loading screen destroys itself, so instance keeps pointing at the first one,
		// and the created callback fires only for that one.
		if (LoadingScreen.instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		LoadingScreen.instance = this;
		if (LoadingScreen.onLoadingScreenCreated != null)
		{
			LoadingScreen.onLoadingScreenCreated();
		}
	}

	private void Initialize()
	{
		// Runs once, from Start or from the first Show, whichever comes first.
		if (this.initialized)
		{
			return;
		}
		this.initialized = true;
		if (this.progressBar)
		{
			this.progressBar.value = 0f;
		}
		this.widget = base.GetComponent<UIWidget>();
		if (this.widget)
		{
			// Starts hidden; Show treats any alpha above 0 as visible.
			this.widget.alpha = 0f;
		}

		this.showStartTime = 0f;
		this.LoadBackground();
		// This subscription is removed again in OnDestroy.
		Language.onLanguageChanged += this.UpdateTip;
	}


	private void LoadBackground()
	{
		if (!this.backgroundTexture)
		{
			return;
		}
		string text = Path.Combine(UnityEngine.Application.streamingAssetsPath, "LoadingScreen.jpg");
		if (!text.Contains("://"))
		{
			text = "file://" + text;
		}
		this.backgroundTex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
		using (WWW wwwResource = new WWW(text))
		{
			// Blocks the calling frame until the file has loaded.
			while (!wwwResource.isDone)
			{
			}
			if (!string.IsNullOrEmpty(wwwResource.error))
			{
				Debug.LogError(wwwResource.error);
				// On error the UITexture is left unchanged and backgroundTex keeps the empty
				// texture created above.
				return;
			}
			this.backgroundTex = wwwResource.textureNonReadable;
		}
		this.backgroundTexture.mainTexture = this.backgroundTex;
	}

	private void OnDestroy()
	{
		// Only the registered instance cleans up the texture, the language subscription and the
		// static reference.
		if (LoadingScreen.instance == this)
		{
			UnityEngine.Object.Destroy(this.backgroundTex);
			Language.onLanguageChanged = (Action)Delegate.Remove(Language.onLanguageChanged, new Action(this.UpdateTip));
			LoadingScreen.instance = null;
		}
	}

	public void Show(bool show = true)
	{
		if (!this.initialized)
		{
			this.Initialize();
		}
		if (!this.widget)
		{
			return;
		}
		// Visibility is read from the widget alpha, and the reset, timing and logging below only
		// run when it actually changes.
		bool flag = this.widget.alpha > 0f;
		this.widget.alpha = ((!show) ? 0f : 1f);
		if (show != flag)
		{
			this.displayedProgress = 0f;
			if (show)
			{
				this.showStartTime = Time.realtimeSinceStartup;
			}
			else
			{
				// On hide, the whole time the screen was up is reported as a step named
				// LoadingScreen, alongside the per-step events.
				float num = Mathf.Max(0f, Time.realtimeSinceStartup - this.showStartTime);
				EventBuilder eventBuilder = new EventBuilder();
				eventBuilder.AddParam("loadingStepName", "LoadingScreen");
				eventBuilder.AddParam("loadingStepDuration", Mathf.RoundToInt(num));
				eventBuilder.AddParam("loadingStepStartTime", Mathf.RoundToInt(this.showStartTime));
				eventBuilder.AddParam("loadingStepEndTime", Mathf.RoundToInt(Time.realtimeSinceStartup));
				eventBuilder.AddParam("loadingStepFirstRun", GUIManager.Instance._firstRun);
				eventBuilder.AddParam("clientVersion", (!Singleton<DDNA>.Instance) ? "null" : Singleton<DDNA>.Instance.ClientVersion);
				eventBuilder.AddParam("sessionCount", EventManager.Instance.SessionCount);
				eventBuilder.AddParam("loadingPoint", PirateEventCreator.LevelLoadingPoint.ToString());
				eventBuilder.AddParam("network_type", PirateEventCreator.NetworkType());
				eventBuilder.AddParam("missionName", (PirateEventCreator.LevelLoadingPoint != PirateEventCreator.LoadingPoint.START) ? PirateEventCreator.PreviousLevelName : "PLAYER STRONGHOLD");
				this.pendingEvents.Add(eventBuilder);
				LoadingScreen.sb.Length = 0;
				LoadingScreen.sb.Append("Loading screen was on for ").Append(num.ToString("0.00")).Append(" seconds").AppendLine();
				for (int i = 0; i < this.status.Count; i++)
				{
					LoadingScreen.PendingObject pendingObject = this.status[i];
					LoadingScreen.sb.AppendLine(pendingObject.ToString());
				}
				StackTraceLogType stackTraceLogType = UnityEngine.Application.stackTraceLogType;
				UnityEngine.Application.stackTraceLogType = StackTraceLogType.None;
				// Long summaries are logged in pieces of at most 1000 characters, e.g. 2500
				// characters become logs of 1000, 1000 and 500; stack traces are off meanwhile and
				// restored after.
				if (LoadingScreen.sb.Length < 1000)
				{
					UnityEngine.Debug.Log(LoadingScreen.sb.ToString());
				}
				else
				{
					for (int i = 0; i < LoadingScreen.sb.Length; i += 1000)
					{
						int length = Mathf.Min(1000, LoadingScreen.sb.Length - i);
						UnityEngine.Debug.Log(LoadingScreen.sb.ToString(i, length));
					}
				}
				UnityEngine.Application.stackTraceLogType = stackTraceLogType;
				// Clearing here means each showing starts with an empty step list and a 0% bar.
				this.status.Clear();
				if (this.progressBar)
				{
					this.progressBar.value = 0f;
				}
				if (this.progressLabel)
				{
					this.progressLabel.text = "0%";
				}
			}
		}
	}

	/// <summary>
	/// Steps of the current showing, looked up by name through FindPending and cleared when the
	/// screen hides.
	/// </summary>
	public List<LoadingScreen.PendingObject> status = new List<LoadingScreen.PendingObject>();

	[Header("Labels")]
	public UILabel tipLabel;
	public UILabel versionNumber;

	[Header("Progress bar")]
	public UIProgressBar progressBar;
	public UILabel progressLabel;

	[Header("Secondary progress bar")]
	public UIProgressBar secondaryProgressBar;
	public UILabel secondaryProgressLabel;

	[Header("Background")]
	public UITexture backgroundTexture;

	/// <summary>
	/// Analytics events queued by Finish and Show until Update can send them.
	/// </summary>
	private List<EventBuilder> pendingEvents = new List<EventBuilder>();

	/// <summary>
	/// Shared by every instance; Show uses it to build the log summary.
	/// </summary>
	private static StringBuilder sb = new StringBuilder();

	private UIWidget widget;

	private float displayedProgress;

	private float nextTipTime;

	private Transform _cachedTransform;

	private GameObject _cachedGameObject;

	/// <summary>
	/// Invoked from Awake when the first instance registers.
	/// </summary>
	public static Action onLoadingScreenCreated;

	private bool initialized;

	private Texture2D backgroundTex;

	private float showStartTime;
}
