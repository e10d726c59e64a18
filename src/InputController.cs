/*
 * Turns screen releases into swarm commands each frame and decides when input counts. Update
 * raycasts from the release point into the world. It then calls SwarmGroupController according to
 * the swarm state and the layer that was hit. Pinch gestures prepare a range attack and long
 * presses use a hero skill. Handlers for network, leaderboard, restart, panel and countdown events
 * set the input and match flags. An idle timer runs during a match and cancels the game once it
 * passes the balanced limit. After each accepted command, isDelayActive blocks further taps until
 * DelayNextTap clears it 0.2 seconds later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InputController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one exposed.
	/// </summary>
	public static InputController Instance;

	[SerializeField] private GameObject TapEffectFX;
	[SerializeField] private GameObject TapCenterEffectFX;

	private Ray touchInputRay;
	private LayerMask touchInputLayerMask;
	private RaycastHit firstTouchInputHit;
	private RaycastHit secondTouchInputHit;
	private Vector3 touchInputHitPoint;
	private TapRecognizer[] tapRecognizer;
	private PinchRecognizer pinchRecognizer;
	private LongPressRecognizer longPressRecognizer;

	/// <summary>
	/// Set when a command is issued and cleared only by DelayNextTap. While set, taps are ignored
	/// and idle time does not grow.
	/// </summary>
	private bool isDelayActive;
	private bool rangeAttackUpgraded;
	private bool actionFreezeCoolDownIsActive;
	private float actionFreezeCoolDownTime;
	/// <summary>
	/// inputAllowed is the state chosen by game events. isTapAllowed can be cleared briefly by
	/// gestures and is then restored from inputAllowed.
	/// </summary>
	private bool isTapAllowed;
	private bool inputAllowed;
    private bool isInMatch;

	private float idleTime;
	private int lastInput;

	public delegate void OnActionFreezeHandler(bool freezeIsActive);
	public static event OnActionFreezeHandler OnActionFreeze;

	/// <summary>
	/// Every set raises OnActionFreeze, even when the value is unchanged. Setting true records the
	/// start time that Update compares against GlobalActionFreezeCoolDown.
	/// </summary>
	public bool ActionFreezeCoolDownIsActive
	{
		get { return this.actionFreezeCoolDownIsActive; }
		set
		{
			this.actionFreezeCoolDownIsActive = value;
			
			if (OnActionFreeze != null)
			{
				OnActionFreeze(this.actionFreezeCoolDownIsActive);
			}

			if (value)
			{
				this.actionFreezeCoolDownTime = Time.time;
			}
		}
	}

    public bool IsInMatch
    {
        get { return this.isInMatch; }
        set
        {
            this.isInMatch = value;
        }
    }

    public void ResetIdleTime()
    {
        this.idleTime = 0f;
    }

    private void Awake()
	{
		Instance = this;
		// Fetched in Awake because OnEnable subscribes to these recognizers and runs before Start.
		// They must be on the same GameObject.
		pinchRecognizer = GetComponent<PinchRecognizer>();
		longPressRecognizer = GetComponent<LongPressRecognizer>();
	}

	private void OnEnable()
	{
		NetworkController.OnConnectToRoom += HandleOnConnectToRoom;
		LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
		GameController.OnRestart += HandleOnRestart;
		GUIController.OnGamePanelOpenClose += HandleOnGamePanelOpenClose;
		LogoAnimationCanvas.OnMatchCountdownStarted += HandleOnMatchCountdownStarted;
		LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
		// The static events keep a reference to the handler, so OnDisable removes each
		// subscription made here.
		pinchRecognizer.OnGesture += OnPinch;
		longPressRecognizer.OnGesture += OnLongPress;
	}

	private void OnDisable()
	{
		NetworkController.OnConnectToRoom -= HandleOnConnectToRoom;
		LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
		GameController.OnRestart -= HandleOnRestart;
		GUIController.OnGamePanelOpenClose -= HandleOnGamePanelOpenClose;
		LogoAnimationCanvas.OnMatchCountdownStarted -= HandleOnMatchCountdownStarted;
		LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
		pinchRecognizer.OnGesture -= OnPinch;
		longPressRecognizer.OnGesture -= OnLongPress;
	}

	private void Start()
	{
		tapRecognizer = GetComponents<TapRecognizer>();

		foreach (TapRecognizer recognizer in tapRecognizer)
		{
			recognizer.OnGesture += OnScreenTap;
		}

		// Raises OnActionFreeze(false) once, so listeners start in the unfrozen state.
		ActionFreezeCoolDownIsActive = false;
	}

	private void Update()
	{
		// While taps are disallowed, nothing below runs, including the idle timer and the freeze
		// cooldown.
		if (this.isTapAllowed == false)
			return;

		if (this.ActionFreezeCoolDownIsActive == true)
		{
			// For example, a freeze set at time 10 with a cooldown of 2 clears on the first frame
			// after time 12. Update returns on every frame of the freeze.
			if (Time.time - this.actionFreezeCoolDownTime > Balancing.Instance.GlobalActionFreezeCoolDown)
				this.ActionFreezeCoolDownIsActive = false;
			return;
		}

		bool isInTutorial = false;
		if (TutorialController.Instance != null)
		{
			isInTutorial = TutorialController.Instance.IsInTutorial;
		}

        // Idle time counts only during a match, outside the tutorial, and between command delays.
        if (!this.isDelayActive && !isInTutorial &&  this.IsInMatch)
		{
			this.idleTime = this.idleTime + Time.deltaTime;
		}

		// Debug builds never cancel for idleness.
		if (this.idleTime > Balancing.Instance.AllowedIdleTime && Debug.isDebugBuild == false)
		{
			GUIController.Instance.ActionCancelGame();
		}

		// A primary-button release, which also covers a touch lift. Idle time resets even when the
		// release lands on UI.
		if (Input.GetMouseButtonUp(0) && this.isDelayActive == false)
		{
			this.idleTime = 0f;

			// && binds tighter than ||, so this returns when a UI object is selected, or when a
			// tutorial dialog exists and is open.
			if (CheckIsOverUI() || TutorialUIDialog.Instance != null && TutorialUIDialog.Instance.IsDialogOpen())
			{
				return;
			}

			this.touchInputRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			// One ray checks swarms, ground and items together. The first hit decides the kind of
			// command.
			this.touchInputLayerMask = (1 << LayerMask.NameToLayer("WholeSwarm") | 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Items"));
			
			if (Physics.Raycast(this.touchInputRay, out this.firstTouchInputHit, 1000f, this.touchInputLayerMask.value))
			{
                this.isDelayActive = true;
				this.DeleteEffects();

				this.touchInputHitPoint = this.firstTouchInputHit.point;

				// When a swarm or item was hit, a second ray continues from that point in the same
				// direction to find the ground behind it. If that ray misses, the first hit point
				// is kept.
				if (this.firstTouchInputHit.collider.gameObject.layer != LayerMask.NameToLayer("Ground"))
				{
					this.touchInputRay = new Ray(this.touchInputHitPoint, this.touchInputRay.direction);
					this.touchInputLayerMask = (1 << LayerMask.NameToLayer("Ground"));

					if (Physics.Raycast(this.touchInputRay, out this.secondTouchInputHit, 1000f, this.touchInputLayerMask.value))
					{
						this.touchInputHitPoint = this.secondTouchInputHit.point;
					}
				}

				if (SwarmGroupController.Instance)
				{
					switch (SwarmGroupController.Instance.GetCurrentSwarmState())
					{
						// Range attack states fire at the point whatever layer was hit.
						case SwarmController.SwarmState.HeroRangeAttack:
							SwarmGroupController.Instance.StartFireHeroRangeAttack(this.touchInputHitPoint);
							break;
						case SwarmController.SwarmState.RangeAttack:
							SwarmGroupController.Instance.StartFireRangeAttack(this.touchInputHitPoint);
							break;
						default:
							if (this.firstTouchInputHit.collider.gameObject.layer == LayerMask.NameToLayer("WholeSwarm"))
							{
								WholeSwarmCollider swarmCollider = this.firstTouchInputHit.collider.gameObject.GetComponent<WholeSwarmCollider>();

								// Tapping the player's own swarm moves it to its centre. Tapping
								// another swarm moves to the point. A hit with no
								// WholeSwarmCollider issues no move, but the tap delay still
								// applies.
								if (swarmCollider != null && swarmCollider.CurrentSwarmController.IsMine() && swarmCollider.CurrentSwarmController.IsPlayerSwarm())
								{
									SwarmGroupController.Instance.MoveToSwarmCenter(this.touchInputHitPoint);
									// Effects are placed one unit above the target point.
									TapCenterEffectFX.transform.position = this.touchInputHitPoint + new Vector3(0, 1f, 0);
									TapCenterEffectFX.SetActive(true);
								}
								else if (swarmCollider != null)
								{
									SwarmGroupController.Instance.MoveToPoint(this.touchInputHitPoint);
									TapEffectFX.transform.position = this.touchInputHitPoint + new Vector3(0, 1f, 0);
									TapEffectFX.SetActive(true);
								}
							}
							else if (this.firstTouchInputHit.collider.gameObject.layer == LayerMask.NameToLayer("Items"))
							{
								SwarmGroupController.Instance.MoveToSwarmCenter(this.touchInputHitPoint);
								TapCenterEffectFX.transform.position = this.touchInputHitPoint + new Vector3(0, 1f, 0);
								TapCenterEffectFX.SetActive(true);
							}
							else
							{
								SwarmGroupController.Instance.MoveToPoint(this.touchInputHitPoint);
								TapEffectFX.transform.position = this.touchInputHitPoint + new Vector3(0, 1f, 0);
								TapEffectFX.SetActive(true);
							}
							break;
					}
				}

				// DelayNextTap is called by name, so renaming it breaks the delay.
				this.Invoke("DelayNextTap", 0.2f);
			}
		}
	}

	private void DeleteEffects()
	{
		TapEffectFX.SetActive(false);
		TapCenterEffectFX.SetActive(false);
	}

	private void OnScreenTap(TapGesture gesture)
	{
	}

	private void OnPinch(PinchGesture pinchGesture)
	{
		// Pinches do nothing until the upgrade is enabled. The flag is refreshed on each room
		// connection.
		if (this.rangeAttackUpgraded == false)
			return;

		if (pinchGesture.State == GestureRecognitionState.Started)
		{
			this.isTapAllowed = false;
			this.isDelayActive = true;
		}

		if (pinchGesture.State == GestureRecognitionState.Ended)
		{
			if (SwarmGroupController.Instance != null)
			{
				SwarmGroupController.Instance.StartPrepareRangeAttack();
			}

			this.Invoke("DelayNextTap", 0.2f);
			// Restores from inputAllowed rather than true, so a pinch ending after input was
			// disabled does not re-enable taps.
			this.isTapAllowed = this.inputAllowed;
		}

		this.idleTime = 0f;
	}

	private void OnLongPress(LongPressGesture gesture)
	{
		if (SwarmGroupController.Instance)
		{
			this.isDelayActive = true;
			this.isTapAllowed = false;

			SwarmGroupController.Instance.UseHeroSkill();

			this.Invoke("DelayNextTap", 0.2f);
		}

		this.idleTime = 0f;
        // isTapAllowed is restored within this same call, so only isDelayActive blocks taps during
        // the following 0.2 seconds.
        this.isTapAllowed = this.inputAllowed;
	}

	private void OnDestroy()
	{
		// Tap recognizers are subscribed in Start and removed here, not in OnDisable.
		foreach (TapRecognizer recognizer in tapRecognizer)
		{
			recognizer.OnGesture -= OnScreenTap;
		}
	}

    private void HandleOnConnectToRoom()
	{
		// The upgrade state is read once per room connection.
		this.rangeAttackUpgraded = UpgradeController.Instance.IsRangAttackEnabled();
		this.idleTime = 0f;

		this.AllowInput(true);
	}

	private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
	{
		this.IsInMatch = false;
		this.AllowInput(false);
	}

	private void HandleOnRestart()
	{
		this.idleTime = 0f;
        this.IsInMatch = true;

        this.AllowInput(true);
    }

	private void HandleOnGamePanelOpenClose(bool isAnyGamePanelOpen)
	{
		// An open panel both leaves match mode, which stops the idle timer, and blocks input.
		this.IsInMatch = !isAnyGamePanelOpen;
		this.AllowInput(!isAnyGamePanelOpen);
	}

	private void HandleOnMatchCountdownEnded()
	{
		ResetIdleTime();

		this.IsInMatch = true;
	}

	private void HandleOnMatchCountdownStarted()
	{
		this.IsInMatch = false;
	}

	private void AllowInput(bool allowInput)
	{
		this.inputAllowed = allowInput;
		this.isTapAllowed = allowInput;
	}

	private bool CheckIsOverUI()
	{
		// Tests the selected UI object rather than the pointer position.
		GameObject go = EventSystem.current.currentSelectedGameObject;

		if (go == null)
		{
			return false;
		}
		else
		{
			return go.layer == LayerMask.NameToLayer("UI");
		}
	}

	private void DelayNextTap()
	{
		this.isDelayActive = false;
	}
}
