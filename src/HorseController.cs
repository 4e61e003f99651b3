/*
 * Drives a rideable horse by turning player input, or the AI motor's speed, into animator
 * parameters each frame, then feeding the animator's root motion into whichever motor, land or
 * swimming, is active. The HorseState value selects both the per-frame animator update in Update
 * and the position and rotation handlers in OnAnimatorMove, while ChangeState swaps motors and
 * toggles the AI rig and static collider to match. Water entry and exit only set animator
 * triggers; the animator later calls OnStartSwimming or OnStopSwimming, which change state and
 * raise the swim events. Spawning places, activates and faces the horse, and an idle or exploring
 * horse left far from the player dissolves away.
 */
using UnityEngine;
using System.Collections;
using TeamUtility.IO;
using RAIN.Core;
using RAIN.Motion;
using Beldavik.Saving;
using UnityEngine.Serialization;

public enum HorseState {
	Exploration,
	Swimming,
	FollowPlayer,
	Mounting,
	Dismounting,
	Idle
}

public class HorseController : MonoBehaviour {
	
	/// <summary>
	/// Multipliers for positive vertical input while exploring; walking leaves input unscaled, so
	/// full forward input 1 becomes a target of 2 when trotting and 3 when galloping.
	/// </summary>
	private const float WALK_SPEED = 1f;
	private const float TROTTING_SPEED = 2f;
	private const float GALLOPING_SPEED = 3f;

	[SerializeField] private CharacterController m_characterController;
	[SerializeField] private AIRig m_aiRig;
	[SerializeField] private Collider m_staticCollider;
	[SerializeField] private Transform m_targetLookAt;
	[SerializeField] private DisolveBodyEffect m_dissolveEffect;
	/// <summary>
	/// Subtracted from the water level to get the swim motor's desired depth on deep water entry;
	/// the stop depths are only exposed through properties here.
	/// </summary>
	[SerializeField] private float m_startSwimDepth;
	[SerializeField] private float m_stopSwimDepth;
	[SerializeField] private float m_stopGallopDepth;
	/// <summary>
	/// Used as a per-frame step: multiplied by delta time, so at 3 and 60 fps each Lerp moves 5% of
	/// the way toward its target.
	/// </summary>
	[SerializeField] private float m_inputSmoothing = 3f;
	/// <summary>
	/// Applied through ScaleDeltaPosition, weighted by an animator curve.
	/// </summary>
	[SerializeField] private float m_rootMotionScaleFactor = 1f;
	[SerializeField] private float m_turnSpeed;
	[SerializeField] private float m_manualCameraControlTimeout = 0.25f;
	/// <summary>
	/// Together with m_goAwayDistance: once this many seconds have passed since the horse last
	/// entered Idle, an idle or exploring horse at least that far from the player despawns.
	/// </summary>
	[SerializeField] private float m_goAwayDelay;
	[FormerlySerializedAs("m_goAwayMinDistance")] [SerializeField] private float m_goAwayDistance;
	/// <summary>
	/// Shared with the AI at Start, and used by OnFollowPlayer as the distance beyond which an idle
	/// or exploring horse starts following.
	/// </summary>
	[SerializeField] private float m_followDistance;
	[SerializeField] private float m_maxWaterDepth;
	[SerializeField] private int m_maxSpawnTryCount = 30;
	[SerializeField] private LayerMask m_spawnCollisionMask;
	[SerializeField] private Transform m_raiderLink;
	/// <summary>
	/// Indexed by MountingDirection cast to int, so the array order must match the enum values.
	/// </summary>
	[SerializeField] private Transform[] m_mountSpots;
	[SerializeField] private GameObject[] m_mountTriggers;

	public event UnityEngine.Events.UnityAction SwimStarted;
	public event UnityEngine.Events.UnityAction SwimEnded;
	public event UnityEngine.Events.UnityAction<HorseController> Despawned;
	public event UnityEngine.Events.UnityAction<HorseController> Destroyed;

	private PlayerController m_playerController;
	private Animator m_animator;
	private SimpleRpgCamera m_mainCamera;
	/// <summary>
	/// Non-null marks that the horse is already in water when OnDeepWaterEnter runs; also needed to
	/// build swim save data.
	/// </summary>
	private WaterVolume m_waterVolume;

	/// <summary>
	/// Null in the Idle and Mounting states; Dismounting keeps whichever motor was active, and its
	/// position and rotation handlers call the motor without a null check.
	/// </summary>
	private IHorseMotor m_activeMotor;
	private HorseLandMotor m_landMotor;
	private HorseSwimmingMotor m_swimMotor;

	private HorseState m_state;
	/// <summary>
	/// Gait cycled by the speed toggle; reset to Walking on entering Exploration and when the
	/// animator reports the horse stopped.
	/// </summary>
	private MovementState m_movementState;

	private bool m_canGallop;
	/// <summary>
	/// Set in Awake and whenever ChangeState takes its default Idle branch; the go-away delay
	/// counts from here.
	/// </summary>
	private float m_idleStartTime;
	private float m_lastMouseX;
	private float m_lastMouseMotionTime;

	#region Properties
	public Animator Animator {
		get { return m_animator; }
	}

	public Transform RootTransform {
		get { return m_characterController.transform; }
	}

	public Transform RiderLink {
		get { return m_raiderLink; }
	}

	public Transform MountSpot {
		get { return m_mountSpots[(int)MountingDirection]; }
	}

	public Transform TargetLookAt {
		get { return m_targetLookAt; }
	}
	
	public AIRig AIRig {
		get { return m_aiRig; }
	}

	public Collider StaticCollider {
		get { return m_staticCollider; }
	}

	public LayerMask SpawnCollisionMask {
		get { return m_spawnCollisionMask; }
	}

	public HorseSwimmingStarter SwimmingStarter { get; private set; }

	public HorseState State {
		get { return m_state; }
	}

	public float StartSwimDepth {
		get { return m_startSwimDepth; }
	}

	public float StopSwimDepth {
		get { return m_stopSwimDepth; }
	}

	public float StopGallopDepth {
		get { return m_stopGallopDepth; }
	}

	public int MaxSpawnTryCount {
		get { return m_maxSpawnTryCount; }
	}

	public bool IsActive {
		// Reflects the root object; despawning deactivates it, and Update does nothing while it is
		// inactive.
		get { return RootTransform.gameObject.activeSelf; }
	}

	public bool IsJumping {
		// Valid only while a motor is active, not in Idle or Mounting.
		get { return m_activeMotor.IsJumping; }
	}

	public bool IsGalloping {
		get { return m_movementState == MovementState.Galloping; }
	}

	public bool IsMovingForward {
		// Reads back the flag this controller wrote during the last animator update.
		get { return m_animator.GetBool("Horse_ShouldMoveForward"); }
	}

	public bool IsSwimming {
		get { return m_state == HorseState.Swimming; }
	}

	public bool CanGallop {
		get { return m_canGallop; }
	}

	/// <summary>
	/// True only while the dissolve coroutine runs; ChangeState, OnSpawn and OnFollowPlayer ignore
	/// calls during that time.
	/// </summary>
	public bool IsDespawning { get; private set; }

	/// <summary>
	/// Set by an animator event through the interaction starter; selects MountSpot.
	/// </summary>
	public HorseMountingDirection MountingDirection { get; set; }

	/// <summary>
	/// True for m_manualCameraControlTimeout seconds after the last mouse motion, and
	/// always true while the animator reports the horse as idle.
	/// </summary>
	private bool ManualCameraControl {
		get { return TimeManager.time <= m_lastMouseMotionTime + m_manualCameraControlTimeout || m_animator.GetBool("Horse_IsIdle"); }
	}
	#endregion

	#region Event Functions

	/// <summary>
	/// Starts Idle with no active motor, so the horse applies no root motion until a state with a
	/// motor is set.
	/// </summary>
	void Awake() {
		m_playerController = PlayerController.GetInstance();
		m_mainCamera = m_playerController.Camera.GetComponent<SimpleRpgCamera>();
		m_animator = GetComponent<Animator>();
		m_landMotor = GetComponent<HorseLandMotor>();
		m_swimMotor = GetComponent<HorseSwimmingMotor>();
		m_state = HorseState.Idle;
		m_movementState = MovementState.Walking;
		m_idleStartTime = TimeManager.time;
		SwimmingStarter = GetComponent<HorseSwimmingStarter>();
		MountingDirection = HorseMountingDirection.Left;
		IsDespawning = false;
		m_canGallop = true;
	}

	void Start() {
		// Pushes the follow distance into the AI's working memory once, before the first frame.
		m_aiRig.AI.WorkingMemory.SetItem("followDistance", m_followDistance);
	}

	void OnDestroy() {
		RaiseDestroyedEvent();
	}

	void Update() {
		if (IsActive) {
		  //make the horse go away if the player goes too far and stops
			if (m_state == HorseState.Idle || m_state == HorseState.Exploration) {
				var distance = Vector3.Distance(m_playerController.transform.position, RootTransform.position);

				// Example: with a 10 s delay and Idle entered at t=100, a player beyond the
				// go-away distance starts the dissolve from t=110; later frames don't restart it
				// because OnDespawn(true) ignores calls while despawning.
				if (TimeManager.time >= m_idleStartTime + m_goAwayDelay && distance >= m_goAwayDistance) {
					this.OnDespawn(true);
				}
			}

		  //detect motion
			if (TeamUtility.IO.InputManager.GetAxis("Mouse X") != 0) {
				// Any horizontal mouse movement refreshes the manual camera timeout; this runs
				// before the pause check, so motion is tracked even while paused.
				m_lastMouseMotionTime = TimeManager.time;
			}

			m_lastMouseX = TeamUtility.IO.InputManager.GetAxis("Mouse X");

		  //dont do anything if time stopped, this fix the problem with time switches
			if (TimeManager.IsPaused) {
				return;
			}

		  //update motors
			if (m_activeMotor != null) {
				// The motor updates before this frame's animator parameters are written.
				m_activeMotor.OnUpdate();
			}

			// Writes input into animator parameters; OnAnimatorMove then applies the resulting
			// root motion for the same state.
			switch (m_state) {
				case HorseState.Idle: UpdateAnimatorIdle(); break;
				case HorseState.Exploration: UpdateAnimatorExploration(); break;
				case HorseState.Swimming: UpdateAnimatorSwimming(); break;
				case HorseState.FollowPlayer: UpdateAnimatorFollowPlayer(); break;
				case HorseState.Mounting: UpdateAnimatorMount(); break;
				case HorseState.Dismounting: UpdateAnimatorDismount(); break;
			}
		}
	}

	/// <summary>
	/// Defining this makes Unity hand root motion to this method instead of applying it; Idle and
	/// Mounting discard it, the other states route it to the active motor.
	/// </summary>
	void OnAnimatorMove() {
		switch (m_state) {
			case HorseState.Idle: UpdatePositionIdle(); UpdateRotationIdle(); break;
			case HorseState.Exploration: UpdatePositionExploration(); UpdateRotationExploration(); break;
			case HorseState.Swimming: UpdatePositionSwimming(); UpdateRotationSwimming(); break;
			case HorseState.FollowPlayer: UpdatePositionFollowPlayer(); UpdateRotationFollowPlayer(); break;
			case HorseState.Mounting: UpdatePositionMount(); UpdateRotationMount(); break;
			case HorseState.Dismounting: UpdatePositionDismount(); UpdateRotationDismount(); break;
		}
	}
	#endregion

	#region Root Motion Functions

	// Scales the proportion of root transform deltaTranslation that gets applied to root transform
	private Vector3 ScaleDeltaPosition(Vector3 deltaPosition) {
		// With factor 1.5 and weight 0.5, a 0.2 m step becomes Lerp(0.2, 0.3, 0.5) = 0.25 m;
		// weight 0 leaves motion unscaled.
		return Vector3.Lerp(deltaPosition, deltaPosition * m_rootMotionScaleFactor, m_animator.GetFloat("Horse_RootMotionScalingWeight"));
	}

	#endregion

	#region Idle State

	private void UpdateAnimatorIdle() {
		// Eases the forward blend toward zero so the animation slows rather than snapping, and
		// clears every movement flag.
		m_animator.SetFloat("Horse_MoveVertical", Mathf.Lerp(m_animator.GetFloat("Horse_MoveVertical"), 0f,  m_inputSmoothing * TimeManager.deltaTime));

		m_animator.SetBool("Horse_ShouldMove", false);
		m_animator.SetBool("Horse_ShouldMoveForward", false);
		m_animator.SetBool("Horse_ShouldMoveBackward", false);
		m_animator.SetBool("Horse_ShouldTurn", false);
	}

	private void UpdatePositionIdle() { }

	private void UpdateRotationIdle() { }

	#endregion

	#region Exploration State

	private void UpdateAnimatorExploration() {
	  //retrieve and calculate input
		var verticalAxis = TeamUtility.IO.InputManager.GetAxis("Vertical");
		var horizontalAxis = TeamUtility.IO.InputManager.GetAxis("Horizontal");
		var vertical = TeamUtility.IO.InputManager.GetAxisRaw("Vertical");

		// Backward input is never scaled by gait.
		if (verticalAxis > 0) {
			if (m_movementState == MovementState.Trotting) {
				verticalAxis *= TROTTING_SPEED;
			} else if (m_movementState == MovementState.Galloping) {
				verticalAxis *= GALLOPING_SPEED;
			}
		}

		// While moving, mouse steering replaces keyboard turning; when idle, horizontal input is
		// kept.
		if (ManualCameraControl && !m_animator.GetBool("Horse_IsIdle")) {
			horizontalAxis = 0f;
		}

	  // Smoothly interpolates between current value and target value	
		verticalAxis = Mathf.Lerp(m_animator.GetFloat("Horse_MoveVertical"), verticalAxis, m_inputSmoothing * TimeManager.deltaTime);
		// MoveTowards takes a fixed step: at smoothing 3 and 60 fps horizontal changes by at most
		// 0.05 per frame, so 0 to 1 takes 20 frames.
		horizontalAxis = Mathf.MoveTowards(m_animator.GetFloat("Horse_MoveHorizontal"), horizontalAxis, m_inputSmoothing * TimeManager.deltaTime);

		// Zeroing after smoothing makes the parameters jump straight to zero when the player loses
		// control.
		if (!m_playerController.IsControllable) {
			horizontalAxis = verticalAxis = vertical = 0f;
		}

		// Update animator
		m_animator.ResetTrigger("Horse_Jump");

		m_animator.SetFloat("Horse_MoveVertical", verticalAxis);
		m_animator.SetFloat("Horse_MoveHorizontal", horizontalAxis);

		// The 0.2 threshold is a dead zone: a raw input magnitude at or below 0.2 counts as not
		// moving.
		m_animator.SetBool("Horse_ShouldMove", Mathf.Abs(vertical) > 0.2f);
		m_animator.SetBool("Horse_ShouldMoveForward", vertical > 0.2f);
		m_animator.SetBool("Horse_ShouldMoveBackward", vertical < -0.2f);
		m_animator.SetBool("Horse_ShouldTurn", Mathf.Abs(horizontalAxis) > 0.2f);

		// Without control, jump, speed toggle and the gait flags stay as they were.
		if(!m_playerController.IsControllable)  {
		    return;
		}

	  //state transitions
		if (TeamUtility.IO.InputManager.GetButtonDown("JumpDodgeKick")) {
			m_animator.SetTrigger("Horse_Jump");
		}

		// Cycle is Walking to Trotting to Galloping to Walking; with galloping disabled, Trotting
		// goes back to Walking.
		if (TeamUtility.IO.InputManager.GetButtonDown("HorseSpeedToggle")) {
			switch (m_movementState) {
				case MovementState.Walking:
					m_movementState = MovementState.Trotting;
					break;
				case MovementState.Trotting:
					m_movementState = m_canGallop ? MovementState.Galloping : MovementState.Walking;
					break;
				case MovementState.Galloping:
					m_movementState = MovementState.Walking;
					break;
			}

			// Re-sends the footstep message so the audio component switches walk and gallop sounds
			// immediately when the horse is moving.
			if (m_animator.GetBool("Horse_ShouldMove") || m_animator.GetBool("Horse_ShouldTurn")) {
				SendMessage("OnHorsePlayMoveSound", SendMessageOptions.DontRequireReceiver);
			}
		}

		// Covers galloping being disabled mid-gallop: the animator is told to leave the gallop and
		// the gait drops to Trotting.
		if (!m_canGallop && m_movementState == MovementState.Galloping) {
			m_animator.SetBool("Horse_ForceEndGallop", true);
			m_movementState = MovementState.Trotting;
		}

		m_animator.SetBool("Horse_IsGalloping", m_movementState == MovementState.Galloping);
		m_animator.SetBool("Horse_IsTrotting", m_movementState == MovementState.Trotting);
	}

	private void UpdatePositionExploration() {
		m_activeMotor.Move(ScaleDeltaPosition(m_animator.deltaPosition));
	}

	private void UpdateRotationExploration() {
		m_activeMotor.Rotate(Animator.deltaRotation);

		if(!m_playerController.IsControllable)  {
			return;
		}

		// While the player steers with the mouse, the camera orbits freely and the horse turns
		// toward the camera's yaw; otherwise the camera stays behind the horse.
		if (ManualCameraControl) {
			m_mainCamera.allowRotation = true;
			m_mainCamera.stayBehindTarget = false;

			// Only look with an offset on manual control
			if (!m_animator.GetBool("Horse_IsIdle")) {
				var targetRotation = Quaternion.Euler(Vector3.up * m_mainCamera.transform.eulerAngles.y);
				// Lerp factor is turn speed times delta time; 5 at 60 fps closes about 8% of the
				// remaining angle per frame.
				RootTransform.rotation = Quaternion.Lerp(RootTransform.rotation, targetRotation, m_turnSpeed * TimeManager.deltaTime);
			}
		} else {
			m_mainCamera.allowRotation = false;
			m_mainCamera.stayBehindTarget = true;
		}
	}
	#endregion

	#region Swimming State

	/// <summary>
	/// Same input pipeline as exploration but without gait scaling or jump; the gait and jump flags
	/// are forced false while swimming.
	/// </summary>
	private void UpdateAnimatorSwimming() {
	  //retrieve and calculate input
		var verticalAxis = TeamUtility.IO.InputManager.GetAxis("Vertical");
		var horizontalAxis = TeamUtility.IO.InputManager.GetAxis("Horizontal");
		var vertical = TeamUtility.IO.InputManager.GetAxisRaw("Vertical");

		if (ManualCameraControl && !m_animator.GetBool("Horse_IsIdle")) {
			horizontalAxis = 0f;
		}

		verticalAxis = Mathf.Lerp(m_animator.GetFloat("Horse_MoveVertical"), verticalAxis, m_inputSmoothing * TimeManager.deltaTime);
		horizontalAxis = Mathf.MoveTowards(m_animator.GetFloat("Horse_MoveHorizontal"), horizontalAxis, m_inputSmoothing * TimeManager.deltaTime);

		if (!m_playerController.IsControllable) {
			horizontalAxis = verticalAxis = vertical = 0f;
		}

		// Update animator
		m_animator.SetFloat("Horse_MoveVertical", verticalAxis);
		m_animator.SetFloat("Horse_MoveHorizontal", horizontalAxis);

		m_animator.SetBool("Horse_ShouldMove", Mathf.Abs(vertical) > 0.2f);
		m_animator.SetBool("Horse_ShouldMoveForward", vertical > 0.2f);
		m_animator.SetBool("Horse_ShouldMoveBackward", vertical < -0.2f);
		m_animator.SetBool("Horse_ShouldTurn", Mathf.Abs(horizontalAxis) > 0.2f);

		m_animator.SetBool("Horse_IsGalloping", false);
		m_animator.SetBool("Horse_IsTrotting", false);
		m_animator.SetBool("Horse_IsJumping", false);
	}

	private void UpdatePositionSwimming() {
		m_activeMotor.Move(ScaleDeltaPosition(m_animator.deltaPosition));
	}

	private void UpdateRotationSwimming() {
		m_activeMotor.Rotate(Animator.deltaRotation);

		if(!m_playerController.IsControllable)  {
			return;
		}
		
		if (ManualCameraControl) {
			m_mainCamera.allowRotation = true;
			m_mainCamera.stayBehindTarget = false;

			// Only look with an offset on manual control
			if (!m_animator.GetBool("Horse_IsIdle")) {
				var targetRotation = Quaternion.Euler(Vector3.up * m_mainCamera.transform.eulerAngles.y);
				RootTransform.rotation = Quaternion.Lerp(RootTransform.rotation, targetRotation, m_turnSpeed * TimeManager.deltaTime);
			}
		} else {
			m_mainCamera.allowRotation = false;
			m_mainCamera.stayBehindTarget = true;
		}
	}
	#endregion

	#region Follow-Player State

	/// <summary>
	/// Flags follow the AI motor's speed instead of player input, and the destination is refreshed
	/// every frame with the player's current position.
	/// </summary>
	private void UpdateAnimatorFollowPlayer() {
		m_animator.SetBool("Horse_ShouldMove", m_aiRig.AI.Motor.Speed > 0.2f);
		m_animator.SetBool("Horse_ShouldMoveForward", m_aiRig.AI.Motor.Speed > 0);
		m_animator.SetBool("Horse_ShouldMoveBackward", m_aiRig.AI.Motor.Speed < 0);
		m_animator.SetBool("Horse_ShouldTurn", false);

		UpdateFollowDestination();
	}

	private void UpdatePositionFollowPlayer() {
		m_activeMotor.Move(ScaleDeltaPosition(m_animator.deltaPosition));
	}

	private void UpdateRotationFollowPlayer() {
		m_activeMotor.Rotate(Animator.deltaRotation);
	}
	
	#endregion

	#region Mount State

	private void UpdateAnimatorMount() {
		m_animator.SetFloat("Horse_MoveVertical", Mathf.Lerp(m_animator.GetFloat("Horse_MoveVertical"), 0f,  m_inputSmoothing * TimeManager.deltaTime));

		m_animator.SetBool("Horse_ShouldMove", false);
		m_animator.SetBool("Horse_ShouldMoveForward", false);
		m_animator.SetBool("Horse_ShouldMoveBackward", false);
		m_animator.SetBool("Horse_ShouldTurn", false);
	}

	private void UpdatePositionMount() { }

	private void UpdateRotationMount() { }

	#endregion

	#region Dismount State

	/// <summary>
	/// Eases input like Idle but, unlike Mounting, still applies root motion through whatever motor
	/// was active.
	/// </summary>
	private void UpdateAnimatorDismount() {
		m_animator.SetFloat("Horse_MoveVertical", Mathf.Lerp(m_animator.GetFloat("Horse_MoveVertical"), 0f,  m_inputSmoothing * TimeManager.deltaTime));

		m_animator.SetBool("Horse_ShouldMove", false);
		m_animator.SetBool("Horse_ShouldMoveForward", false);
		m_animator.SetBool("Horse_ShouldMoveBackward", false);
		m_animator.SetBool("Horse_ShouldTurn", false);
	}

	private void UpdatePositionDismount() {
		m_activeMotor.Move(ScaleDeltaPosition(m_animator.deltaPosition));
	}

	private void UpdateRotationDismount() {
		m_activeMotor.Rotate(Animator.deltaRotation);
	}
	#endregion

	#region Animation Motor

	/// <summary>
	/// Ignored while despawning. Dismounting touches only the camera, leaving collider, AI and
	/// motor as they were; the default branch, Idle, enables the static collider, clears the motor
	/// and restarts the go-away timer.
	/// </summary>
	public void ChangeState(HorseState state) {
		if (!IsDespawning) {
			m_state = state;
		
			switch (m_state) {
				case HorseState.Exploration:
					m_movementState = MovementState.Walking;
				
					m_staticCollider.enabled = false;
					m_aiRig.AI.IsActive = false;
					ChangeToLandMotor();
					break;

				case HorseState.Swimming:
					m_staticCollider.enabled = false;
					m_aiRig.AI.IsActive = false;
					ChangeToSwimMotor();
					break;

				case HorseState.FollowPlayer:
					m_staticCollider.enabled = false;
					m_aiRig.AI.IsActive = true;
					ChangeToLandMotor();
					break;

				case HorseState.Mounting:
					m_staticCollider.enabled = false;
					m_aiRig.AI.IsActive = false;
					ClearActiveMotor();
					break;

				case HorseState.Dismounting:
					m_mainCamera.allowRotation = true;
					m_mainCamera.stayBehindTarget = false;
					break;
						
				default:
					m_staticCollider.enabled = true;
					m_aiRig.AI.IsActive = false;
					m_idleStartTime = TimeManager.time;
					ClearActiveMotor();
					break;
			}
		}
	}

	/// <summary>
	/// Does nothing when the land motor is already active, so OnEnter isn't re-run; otherwise the
	/// old motor exits before the new one enters.
	/// </summary>
	private void ChangeToLandMotor() {
		if (m_activeMotor != m_landMotor) {
			if (m_activeMotor != null) {
				m_activeMotor.OnExit();
			}

			m_activeMotor = m_landMotor;
			m_activeMotor.OnEnter();
		}
	}

	private void ChangeToSwimMotor() {
		if (m_activeMotor != m_swimMotor) {
			if (m_activeMotor != null) {
				m_activeMotor.OnExit();
			}

			m_activeMotor = m_swimMotor;
			m_activeMotor.OnEnter();
		}
	}

	private void ClearActiveMotor() {
		if (m_activeMotor != null) {
			m_activeMotor.OnExit();
			m_activeMotor = null;
		}
	}
	#endregion

	#region Animation Events

	/// <summary>
	/// Resets both state triggers first so a stale opposite trigger can't fire after this one.
	/// </summary>
	private void SetStateTrigger(string name) {
		ResetStateTriggers();
		Animator.SetTrigger(name);
	}

	private void ResetStateTriggers() {
		Animator.ResetTrigger("Horse_EnterExploration");
		Animator.ResetTrigger("Horse_EnterSwimming");
	}
	#endregion

	#region Spawning

	public void OnDestroySelf() {
		Object.Destroy(RootTransform.gameObject);
	}

	/// <summary>
	/// dissolve true starts the animated despawn unless one is running; dissolve false stops a
	/// running effect, or else deactivates at once and raises Despawned.
	/// </summary>
	public void OnDespawn(bool dissolve = false) {
		if (dissolve) {
			if (!IsDespawning) {
				StartCoroutine(OnDespawnAnimated());
			}
		} else {
			if (IsDespawning) {
				m_dissolveEffect.Stop();
			} else {
				RootTransform.gameObject.SetActive(false);
				RaiseDespawnedEvent();
				IsDespawning = false;
			}
		}
	}

	/// <summary>
	/// Polls once per frame. Despawned is raised before IsDespawning clears, so a handler calling
	/// OnSpawn is ignored.
	/// </summary>
	private IEnumerator OnDespawnAnimated() {
		IsDespawning = true;
		m_dissolveEffect.Play();

		while (m_dissolveEffect.IsDissolving) {
			yield return null;
		}

		RootTransform.gameObject.SetActive(false);
		RaiseDespawnedEvent();
		IsDespawning = false;
	}

	/// <summary>
	/// The player's height is replaced with the spawn height so LookAt yields only a yaw; a player
	/// 2 m above still leaves the horse level.
	/// </summary>
	public void OnSpawn(Vector3 spawnPosition, bool followPlayer = true) {
		if (!IsDespawning) {
			OnSpawn(spawnPosition, Quaternion.identity, followPlayer);

			Vector3 playerPosition = m_playerController.transform.position;
			playerPosition.y = spawnPosition.y;
			RootTransform.LookAt(playerPosition);
		}
	}

	public void OnSpawn(Vector3 spawnPosition, Quaternion rotation, bool followPlayer = true) {
		if (!IsDespawning) {
			RootTransform.position = spawnPosition;
			RootTransform.rotation = rotation;

			// The destination is written before activation and the state change, so following
			// starts toward the player's current position.
			UpdateFollowDestination();
			RootTransform.gameObject.SetActive(true);

			if (followPlayer) {
				ChangeState(HorseState.FollowPlayer);
			} else {
				ChangeState(HorseState.Idle);
			}

			// Sibling components react, such as the audio controller's delayed spawn sound.
			SendMessage("OnHorseSpawned", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// A horse within the follow distance stays where it is.
	/// </summary>
	public void OnFollowPlayer() {
		if (IsActive && !IsDespawning) {
			if (m_state == HorseState.Idle || m_state == HorseState.Exploration) {
				float distance = Vector3.Distance(m_playerController.transform.position, RootTransform.position);

				if (distance > m_followDistance) {
					UpdateFollowDestination();	
					ChangeState(HorseState.FollowPlayer);
				}
			}
		}
	}

	private void UpdateFollowDestination() {
		m_aiRig.AI.WorkingMemory.SetItem("playerPosition", m_playerController.transform.position);
	}
	#endregion

	#region Saving and Restoring

	/// <summary>
	/// If the volume can't be resolved, logs and leaves state unchanged; otherwise restores depth
	/// and requests swimming through the animator, which later calls OnStartSwimming.
	/// </summary>
	public void OnRestoreSwimState(HorseSwimmingSaveData saveData) {
		var registry = UniqueIDRegistry.Find();

		if (registry != null) {
			var uniqueIdComponent = registry.GetByID(saveData.waterVolumeID);
			m_waterVolume = uniqueIdComponent.GetComponent<WaterVolume>();
		}

		if (m_waterVolume == null) {
			Debug.LogError("Could not identity water volume when loading player data.");
			return;
		}

		m_swimMotor.DesiredDepth = saveData.desiredDepth;
		SetStateTrigger("Horse_EnterSwimming");
	}

	/// <summary>
	/// Returns null unless swimming in a known volume carrying a UniqueID, so callers must handle
	/// null.
	/// </summary>
	public HorseSwimmingSaveData GetSwimmingSaveData() {
		if (m_state == HorseState.Swimming && m_waterVolume != null) {
			var waterUniqueIdComponent = m_waterVolume.GetComponent<UniqueID>();

			if (waterUniqueIdComponent != null) {
				return new HorseSwimmingSaveData() { 
					desiredDepth = m_swimMotor.DesiredDepth, 
					waterVolumeID = waterUniqueIdComponent.ID 
				};
			}
			else {
				Debug.LogError("Water volume game-object must have a UniqueID component.", m_waterVolume);
			}
		}

		return null;
	}
	#endregion

	#region External Messages

	public void OnDeepWaterEnter(WaterVolume volume) {
		// Example: water level 10 and start-swim depth 1.5 give a desired depth of 8.5.
		var desiredDepth = volume.WaterLevel - m_startSwimDepth;
		var wasInWater = m_waterVolume != null;

		m_swimMotor.DesiredDepth = desiredDepth;
		m_waterVolume = volume;

		// Pushes down only on first entry while airborne, not when passing from one volume to
		// another.
		if (!m_landMotor.IsGrounded && !wasInWater) {
			m_swimMotor.PushDown();
		}

		SetStateTrigger("Horse_EnterSwimming");
	}

	public void OnDeepWaterExit(WaterVolume volume) {
		m_waterVolume = null;
		SetStateTrigger("Horse_EnterExploration");
	}

	/// <summary>
	/// ChangeState runs before the event, so SwimStarted listeners already see IsSwimming true.
	/// </summary>
	private void OnStartSwimming() {
		ChangeState(HorseState.Swimming);

		m_playerController.SetAIVisibility(false);
		RaiseSwimStartedEvent();
	}

	private void OnStopSwimming() {
		ChangeState(HorseState.Exploration);

		m_playerController.SetAIVisibility(true);
		RaiseSwimEndedEvent();
	}

	// message sent by ai rig
	public void OnReachedPlayerPosition() {
		// Entering Idle also enables the static collider and restarts the go-away timer.
		this.ChangeState(HorseState.Idle);
		Debug.Log("The horse has reached its destination!");
	}

	// animator event
	private void OnJump() {
		m_landMotor.Jump();
	}

	// animator event
	private void OnHorseStopped() {
		// The next movement after a stop starts at walking gait.
		m_movementState = MovementState.Walking;
	}

	public void EnableMountTriggers() {
		foreach (var trigger in m_mountTriggers) {
			trigger.SetActive(true);
		}
	}

	public void DisableMountTriggers() {
		foreach (var trigger in m_mountTriggers) {
			trigger.SetActive(false);
		}
	}

	/// <summary>
	/// Takes effect on the next exploration update, which forces an active gallop down to trotting.
	/// </summary>
	public void SetGallopEnabled(bool canGallop) {
		m_canGallop = canGallop;
	}	
	#endregion

	#region Event Raising

	private void RaiseSwimStartedEvent() {
		if (SwimStarted != null) {
			SwimStarted.Invoke();
		}
	}

	private void RaiseSwimEndedEvent() {
		if (SwimEnded != null) {
			SwimEnded.Invoke();
		}
	}

	private void RaiseDespawnedEvent() {
		if (Despawned != null) {
			Despawned(this);
		}
	}

	private void RaiseDestroyedEvent() {
		if (Destroyed != null) {
			Destroyed(this);
		}
	}
	#endregion

	private enum MovementState { Walking, Trotting, Galloping }
}
