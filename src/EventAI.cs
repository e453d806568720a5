using UnityEngine;

/// <summary>
/// AI component for event animals.
/// </summary>
public class EventAI : TappableAnimal {

	#region Public variables

	/// <summary>
	/// Speed of the event animal.
	/// </summary>
	[Tooltip("Speed of the event animal")]
	public float Speed = 5;

	/// <summary>
	/// How fast the event animal turns.
	/// </summary>
	[Tooltip("How fast the event animal turns")]
	public float TurnSpeed = 30;

	/// <summary>
	/// Turn interval.
	/// Controls how often the event animal turns.
	/// This is the minimum interval.
	/// </summary>
	[Tooltip("Turn interval.\nControls how often the event animal turns.\nThis is the minimum interval.")]
	public float TurnIntervalMin = 1;

	/// <summary>
	/// Turn interval.
	/// Controls how often the event animal turns.
	/// This is the maximum interval.
	/// </summary>
	[Tooltip("Turn interval.\nControls how often the event animal turns.\nThis is the maximum interval.")]
	public float TurnIntervalMax = 2;

	/// <summary>
	/// Reward for catching an event animal.
	/// </summary>
	[Tooltip("Reward for catching an event animal.")]
	public int RewardPerCatch = 20;

	/// <summary>
	/// Cached renderer reference.
	/// </summary>
	[HideInInspector]
	public Renderer cachedRenderer;

	public GameObject CollectParticleResource;
	#endregion

	#region Private variables

	/// <summary>
	/// The target rotation.
	/// </summary>
	float rotTarget;

	/// <summary>
	/// The time when turning will occur.
	/// </summary>
	float turnTime;

	/// <summary>
	/// Navmesh area mask of the walkable area.
	/// </summary>
	private static int areaWalkable = -1;

	#endregion

	#region Public methods

	/// <summary>
	/// Raises the start event.
	/// </summary>
	public override void Start() {
		
		// These checks run before base.Start, so a discarded animal is never set up.
		if( !GameManager.Instance.eventActive || GameManager.Instance.specialEventType != eEventType.EASTER || TutorialsManager.Instance.AnyMainTutorialsLeftToDo()  ){
			Destroy(this.gameObject);
			return;
		}

		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD) { // Only appear in Easter missions.
			Destroy(this.gameObject);
			return;
		}

		base.Start();
		
		if (!cachedRenderer) {
			cachedRenderer = GetComponentInChildren<Renderer>();
		}

		// Static and shared by all instances. -1 means it has not been computed yet. Area index n
		// gives mask 1 << n, so area 3 gives 8.
		if (areaWalkable == -1) {
			areaWalkable = (1 << NavMesh.GetAreaFromName("Walkable"));
		}
		
		// Immediately respawn.
		Respawn();
	}
	
	/// <summary>
	/// Raises the update event.
	/// </summary>
	private void Update() {

		if (!WakeFromSleep()) {
			return;
		}

		if ( turnTime < Time.time ) {
			getNewRotTarget();
		}
		
		// Handle rotation.
		updateTurn();
		
		// Update movement.
		updateMovement();
	}

	/// <summary>
	/// Gets a new target rotation.
	/// </summary>
	private void getNewRotTarget() {
		float currRot = cachedTransform.rotation.eulerAngles.y;
		// The sign of a random value picks a left or right turn of exactly 45 degrees. Mathf.Sign
		// returns 1 for zero, so zero turns right.
		float modRot = 45.0f * (Mathf.Sign(Random.Range(-1.0f, 1.0f)));
		rotTarget = currRot + modRot;
		// The next turn comes TurnIntervalMin to TurnIntervalMax seconds from now.
		turnTime = Time.time + Mathf.Abs(Random.Range(TurnIntervalMin, TurnIntervalMax));
	}

	/// <summary>
	/// Updates the turn.
	/// </summary>
	private void updateTurn() {
		float currRot = cachedTransform.rotation.eulerAngles.y;
		// Compares whole degrees, so a target within one degree counts as reached.
		if ( System.Math.Abs((int)rotTarget - (int)currRot) < 1 ) {
			return;
		}
		
		// LerpAngle takes the shortest way across the 0/360 wrap. With TurnSpeed 30 at 60 fps, t
		// is 0.5, so each frame covers half of the remaining angle.
		float change = Mathf.LerpAngle( currRot, rotTarget, Time.deltaTime * TurnSpeed);
		cachedTransform.rotation = Quaternion.Euler(new Vector3(0, change, 0));
	}

	/// <summary>
	/// Updates the movement.
	/// </summary>
	private void updateMovement() {

		NavMeshHit hit;

		Vector3 currPos = cachedTransform.position;
		Vector3 newPos = currPos + (cachedTransform.forward * Speed * Time.deltaTime);

		// The step is taken only if walkable navmesh lies within 0.25 units. Only y snaps to the
		// navmesh height; x and z stay as computed.
		if ( NavMesh.SamplePosition(newPos, out hit, 0.25f, areaWalkable ) ) {
			Vector3 npos = hit.position;
			float y = npos.y;

			newPos.y = y;
			cachedTransform.position = newPos;
		} else {
			// Off the walkable area the animal stays put this frame and turns around.
			getNewRotTargetOpposite();
		}
	}

	/// <summary>
	/// Gets a new target rotation opposite of
	/// of previous target.
	/// </summary>
	private void getNewRotTargetOpposite() {
		float currRot = cachedTransform.rotation.eulerAngles.y;
		rotTarget = currRot + 180.0f;
		turnTime = Time.time + Mathf.Abs(Random.Range(TurnIntervalMin, TurnIntervalMax));
	}

	protected override bool WakeFromSleep() {

		if ( Sleeping ) {
			return false;
		}

		// With fewer than 5 buildings it stays hidden, and waking is pushed SleepTime further
		// away.
		if ( Building.AllInstances.Count < 5 ) {
			wakeupTime = Time.time + SleepTime;
			return false;
		}

		// True only when the animal goes from hidden to shown, so Appear runs once per reveal.
		bool appeared = false;
		if (cachedRenderer) {
			if (!cachedRenderer.enabled) {
				cachedRenderer.enabled = true;
				appeared = true;
			}
		}

		if ( cachedCollider ) {
			if ( !cachedCollider.enabled ) {
				cachedCollider.enabled = true;
				appeared = true;
			}
		}

		if (appeared) {
			Appear();
		}

		return true;
	}


	public override void Respawn() {
		
		// Integer Random.Range excludes the maximum.
		int duration = Random.Range(GameManager.Instance.easterMoneyDespawnTimeMin, GameManager.Instance.easterMoneyDespawnTimeMax);
		wakeupTime = Time.time + duration;

		// start invisible
		if (cachedRenderer) {
			cachedRenderer.enabled = false;
		}
		if (cachedCollider) {
			cachedCollider.enabled = false;
		}

		// wait until we have buildings.
		if ( Building.AllInstances.Count == 0 ) {
			// With no buildings the animal stays hidden where it is.
			return;
		}

		// choose random building and begin near there.
		int index = Random.Range(0, Building.AllInstances.Count);
		Building building = Building.AllInstances[index];
		if (building) {
			Vector3 bPos = building.cachedTransform.position;

			NavMeshHit hit;

			// A wide 100-unit search finds walkable ground near the building. If none is found,
			// the building's own position is used.
			if ( NavMesh.SamplePosition(bPos, out hit, 100, areaWalkable ) ) {
				bPos = hit.position;
			}

			cachedTransform.position = bPos;

			rotTarget = Random.Range(0f,360f);
			cachedTransform.rotation = Quaternion.Euler( new Vector3(0,rotTarget,0) );
		}
	}

	/// <summary>
	/// Raises the press event.
	/// </summary>
	public override void OnPress() {

		// this can happen if you catch the animal before its visible.
		if ( wakeupTime > Time.time ) {
			return;
		}

		// can't catched invisible animals.
		if ( cachedRenderer && !cachedRenderer.enabled ) {
			return;
		}

		// The payout is added both to the event currency and to the mission's reward tally.
		GameManager.Instance.LocalPlayerData.SetTokens(GameManager.Instance.LocalPlayerData.GetTokens() + GameManager.Instance.EasterCurrencyRewardCount);
		GameManager.Instance.CurrentMissionReward += GameManager.Instance.EasterCurrencyRewardCount;
		if (CollectParticleResource)
		{
			GameObject coinPickupobj = Instantiate(CollectParticleResource, cachedTransform.position,Quaternion.identity) as GameObject;
			coinPickupobj.transform.localScale = Vector3.one;
			Destroy(coinPickupobj,2);
		}
		CollectMessage msg = GUIManager.Instance.ShowCollectMessage3D( GameManager.Instance.EasterCurrencyRewardCount,"Easter_Currency_Icon", cachedTransform.position, Color.white, string.Empty, false);
		if (msg) {
			msg.SetOffset( new Vector3(0,-60,0) );
		}

		// Reward, particles and message are issued before base.OnPress runs.
		base.OnPress();
	}
	#endregion
}
