/*
 * Moves and animates one unit of a swarm. Init places it and picks whether it flocks. Move takes
 * the swarm's centre and radius, and SetPosition eases the unit toward that centre plus its own
 * CurrentLocalPosition, then makes it a child of the swarm's transform once the ease ends. Idle,
 * Move, RangeAttack and Fight cycle sprite arrays in the Animate coroutine, while death and
 * collect fire Animator triggers and switch the Animator off 1.5 s later. Every request is stored
 * in LastAnimationCommand so OnEnable can replay it, and Kill plays death before handing the unit
 * back to BoidPool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Boid : MonoBehaviour
{

    #region Editor-Settable

    public SpriteRenderer BoidSpriteRenderer;

    [SerializeField]
    private Sprite[] idleSprites;
    [SerializeField]
    private Sprite[] attackSprites;
    [SerializeField]
    private Sprite[] collectSprites;
    [SerializeField]
    private Sprite[] deathSprites;
    [SerializeField]
    private Sprite[] rangeAttackSprites;
    [SerializeField]
    private Sprite[] runningSprites;
    [SerializeField]
    private Sprite[] runningDownSprites;
    [SerializeField]
    private Sprite[] runningUpSprites;
    [SerializeField]
    private Sprite[] runningVerticalDownSprites;
    [SerializeField]
    private Sprite[] runningVerticalUpSprites;

    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Transform shadow;

    #endregion

    #region Private Vars

    /// <summary>
    /// Four values for the Animator float "IndexDeath"; SetAnimation picks one with Random.Range(0,
    /// 4), whose integer upper bound is exclusive, so each index 0 to 3 can be chosen.
    /// </summary>
    private List<float> deathAnimationVariance = new List<float>() { 0f, 0.22f, 0.44f, 0.66f };

    /// <summary>
    /// Set by Animate when the frame index wraps past the last sprite; a finished Fight or
    /// RangeAttack cycle then switches to another animation.
    /// </summary>
    private bool isAnimationCircleFinished = false;
    private Vector2 vectorZeroSpeed = Vector2.zero;
    private SwarmController parentSwarm;

    /// <summary>
    /// Stored only by the Animator branch of SetAnimation; PlayNextAnimation replays this pair.
    /// </summary>
    private SwarmController.SwarmAnimation lastAnimation;

    private Vector3 lastDirection;

    private Vector3 spawnRotation;
    private Vector3 lastPosition;
    private Vector3 tempLocalPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// World-space target of the current ease: swarm centre plus local offset, with y forced to 3,
    /// or 1.4 for a Catapult.
    /// </summary>
    private Vector3 moveToPosition;
    /// <summary>
    /// When false, Move does nothing unless the unit has drifted out of the swarm's bounds.
    /// </summary>
    private bool isFlocking = false;
    /// <summary>
    /// True during the 1.2 s collect delay from Init; Move returns at once until
    /// StartFlockingAfterCollect clears it.
    /// </summary>
    private bool initTime = false;

    private float currentSwarmRadius;
    private int currentSwarmRadiusIndex;
    /// <summary>
    /// Last known swarm centre; IsOutOfBounce measures distance from here.
    /// </summary>
    private Vector3 currentSwarmPosition;

    /// <summary>
    /// LastAnimationCommand is a field, not a property, so calling SetAnimationCommand on it
    /// changes the stored struct itself rather than a copy; IsSet tells a recorded command apart
    /// from the default value.
    /// </summary>
    public struct AnimationCommand
    {
        public SwarmController.SwarmAnimation SwarmAnimation;
        public Vector3 MoveToDirection;
        public bool ForceMoving;
        public bool IsSet;

        public void SetAnimationCommand(SwarmController.SwarmAnimation swarmAnimation, Vector3 moveToDirection, bool forceMoving = false)
        {
            this.SwarmAnimation = swarmAnimation;
            this.MoveToDirection = moveToDirection;
            this.ForceMoving = forceMoving;
            this.IsSet = true;
        }
    }

    #endregion

    #region Public Vars

    /// <summary>
    /// Unique per instance within a run: Awake takes the next value of the static counter.
    /// </summary>
    public int Id;
    public Vector3 CurrentLocalPosition;
    public bool IsCurrentlyInBoidPool;
    public bool IsCollisionModeActive;
    /// <summary>
    /// SetAnimation records the command but plays nothing for a Soldier while this is false.
    /// </summary>
    public bool IsActive;
    /// <summary>
    /// True once the unit is a child of the swarm's transform; SetPosition then no longer moves it
    /// in world space, because the parent carries it.
    /// </summary>
    public bool IsParented;
    public string ParentSwarmAsString;

    public enum BoidType
    {
        Soldier,
        Hero,
        Catapult
    }

    public BoidType CurrentBoidType;

    public AnimationCommand LastAnimationCommand = new AnimationCommand();

    /// <summary>
    /// Static, so it is shared by all units; each Awake takes one value and increments it.
    /// </summary>
    private static int boidIDCounter = 0;

    /// <summary>
    /// Result of IsOutOfBounce from the latest Move; it lets a unit that is not flocking still be
    /// pulled back toward the swarm.
    /// </summary>
    private bool outOfSwarmBounce;

    public GameObject OdinsBlessingFx;

    #endregion

    #region Public Methods

    /// <summary>
    /// The BoidDeath request goes down the Animator branch of SetAnimation, which stops the sprite
    /// loop; DeactivateIn then runs by name after the given delay.
    /// </summary>
    public void Kill(Vector3 swarmDirection, float deactivateBoidInSeconds)
    {
        SetAnimation(SwarmController.SwarmAnimation.BoidDeath, swarmDirection, false);

        Invoke("DeactivateIn", deactivateBoidInSeconds);
    }

    public void DisableAnimator()
    {
        if (this.animator == null)
        {
            return;
        }

        this.animator.enabled = false;
    }

    /// <summary>
    /// The Hero check in SetParentSwarm reads CurrentBoidType as it is before the assignment below.
    /// </summary>
    public void Init(SwarmController parent, BoidType type, Vector3 newPosition, Vector3 newLocalPosition)
    {
        SetParentSwarm(parent);

        CurrentBoidType = type;
        CurrentLocalPosition = newLocalPosition;

        ResetBone();

        // Starts with the swarm's current animation and direction so a newly added unit matches
        // the rest.
        this.SetAnimation(parentSwarm.GetCurrentSwarmAnimation(), parentSwarm.GetSwarmDirection());

        // A Hero keeps a zero local offset and sits on the swarm centre; Soldiers and Catapults
        // flock.
        switch (CurrentBoidType)
        {
            case BoidType.Soldier:
                isFlocking = true;
                break;
            case BoidType.Hero:
                CurrentLocalPosition = Vector3.zero;
                break;
            case BoidType.Catapult:
                isFlocking = true;
                break;
            default:
                break;
        }

        // Units other than a Hero snap to newPosition and reset the ease, so the next SetPosition
        // starts a new interpolation from here.
        if (type != BoidType.Hero)
        {
            moveToPosition = newPosition;
            myTransform.position = newPosition;
            isMoveInProgress = false;
            moveProgress = 0;
        }

        BoidSpriteRenderer.color = parent.ParentGroup.GroupColor;
    }

    public void Init(SwarmController parent, Vector3 newPosition, Vector3 newLocalPosition, bool withInitDelay = true, bool isVisible = true)
    {
        CurrentBoidType = BoidType.Soldier;

        // Read before SetParentSwarm runs, so it is true only when the unit had no parent swarm
        // before this call; such a unit plays Collect, and the others play Idle.
        bool isFirstBoid = parentSwarm == null;

        if (isVisible)
        {
            // Same height that SetPosition forces for units that are not Catapults.
            newPosition.y = 3f;

            myTransform.position = newPosition;
            moveToPosition = newPosition;
            CurrentLocalPosition = newLocalPosition;

            SetParentSwarm(parent);

            ResetBone();

            SetAnimation(isFirstBoid ? SwarmController.SwarmAnimation.Collect : SwarmController.SwarmAnimation.Idle, parent.SwarmDirection);
        }
        else
        {
            // Hidden path: no animation is set, and SetPositionInstantly parents the transform and
            // places it at the local offset.
            ResetBone();

            SetPositionInstantly(newPosition, newLocalPosition, parent.transform, false);
        }

        if (isVisible)
        {
            // With the delay, initTime blocks Move for 1.2 s while Collect plays; without it,
            // flocking starts at once.
            if (withInitDelay)
            {
                initTime = true;
                Invoke("StartFlockingAfterCollect", 1.2f);
            }
            else
            {
                StartFlockingAfterCollect();
            }
        }

        isMoveInProgress = false;
        moveProgress = 0;

        BoidSpriteRenderer.color = parent.ParentGroup.GroupColor;
    }

    /// <summary>
    /// Also updates moveToPosition, so a later ease does not head back toward a stale target.
    /// </summary>
    public void SetPositionInstantly(Vector3 newPosition, Vector3 newLocalPositon)
    {
        myTransform.position = newPosition;
        moveToPosition = newPosition;
        CurrentLocalPosition = newLocalPositon;
    }

    /// <summary>
    /// The transform is reparented first, so the localPosition writes below are relative to
    /// newParent.
    /// </summary>
    public void SetPositionInstantly(Vector3 newPosition, Vector3 localPosition, Transform newParent, bool parentToSwarm)
    {
        transform.SetParent(newParent);
        IsParented = parentToSwarm;

        // A Hero goes to the parent's position at y 3 when parentToSwarm is true, to the world
        // origin at y 3 if that parent is null, or to local (0, 3, 0) otherwise; it returns before
        // parentSwarm or CurrentLocalPosition are touched.
        if (CurrentBoidType == BoidType.Hero)
        {
            moveToPosition = Vector3.zero;
            moveToPosition.y = 3f;

            if (parentToSwarm)
            {
                if (newParent != null)
                {
                    moveToPosition = newParent.position;
                    moveToPosition.y = 3f;
                }

                myTransform.position = moveToPosition;
            }
            else
            {
                myTransform.localPosition = moveToPosition;
            }

            return;
        }

        // A null parent keeps the previous parentSwarm.
        if (newParent != null)
        {
            parentSwarm = newParent.GetComponent<SwarmController>();
        }

        if (parentSwarm != null)
        {
            currentSwarmPosition = parentSwarm.transform.position;
        }

        CurrentLocalPosition = localPosition;

        moveToPosition = newPosition;
        moveToPosition.y = CurrentBoidType == BoidType.Catapult ? 1.4f : 3f;

        // True places the unit at the world target; false places it at its local offset under
        // newParent.
        if (parentToSwarm)
        {
            myTransform.position = moveToPosition;
        }
        else
        {
            myTransform.localPosition = CurrentLocalPosition;
        }
    }

    public void Move(Vector3 centerPosition, float parenSwarmRadius)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (this.initTime)
        {
            return;
        }

        if (CurrentBoidType == BoidType.Hero)
        {
            return;
        }

        // Measured against the centre and radius stored by the previous call, because they are
        // updated only after this check.
        outOfSwarmBounce = IsOutOfBounce();

        if (!isFlocking && !outOfSwarmBounce)
        {
            return;
        }

        currentSwarmPosition = centerPosition;
        currentSwarmRadius = parenSwarmRadius;
        SetPosition();
    }

    public void SetSpawnRotation()
    {
        this.spawnRotation = myTransform.localEulerAngles;
    }

    public void SetParentSwarm(SwarmController parent)
    {
        if (CurrentBoidType == BoidType.Hero)
        {
            return;
        }

        // Clearing IsParented makes the next SetPosition start a new ease toward the new swarm and
        // reparent the unit when it ends.
        IsParented = false;
        parentSwarm = parent;

        if (parent != null)
        {
            ParentSwarmAsString = parent.gameObject.name;
        }
    }

    public SwarmController GetParentSwarm()
    {
        return parentSwarm;
    }

    /// <summary>
    /// Called by name from Kill; CancelInvoke() with no argument drops every pending Invoke on this
    /// component, such as StartFlockingAfterCollect, before the unit goes back to the pool.
    /// </summary>
    public void DeactivateIn()
    {
        this.CancelInvoke();
        BoidPool.Instance.FreePooledObject(this);
    }

    #endregion

    #region MonoBehaviour Methods

    void Awake()
    {
        SetID();

        // myTransform and frames are set here so Init, Move and Animate have them before any
        // SetAnimation.
        myTransform = transform;
        currentSwarmRadiusIndex = Random.Range(0, 2);

        this.frames = this.idleSprites;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Deactivating a GameObject stops its coroutines, so replaying the last command restarts the
    /// sprite loop or Animator trigger after the unit is reused.
    /// </summary>
    void OnEnable()
    {
        if (LastAnimationCommand.IsSet)
        {
            SetAnimation(LastAnimationCommand.SwarmAnimation, LastAnimationCommand.MoveToDirection, LastAnimationCommand.ForceMoving);
        }

        currentFrame = 0;
        prevFrame = currentFrame;
    }

    private void SetID()
    {
        Id = boidIDCounter;
        boidIDCounter++;
    }

    /// <summary>
    /// Puts the Animator's transform and the shadow back to neutral and shows idleSprites[0], which
    /// must exist.
    /// </summary>
    private void ResetBone()
    {
        animator.transform.localPosition = Vector3.zero;
        animator.transform.localEulerAngles = Vector3.zero;
        animator.transform.localScale = Vector3.one;
        shadow.localPosition = Vector3.zero;

        this.BoidSpriteRenderer.sprite = this.idleSprites[0];
    }

    private void PlayNextAnimation()
    {
        SetAnimation(lastAnimation, lastDirection);
    }

    /// <summary>
    /// Checks whether the boid is outside the bounds of its swarm
    /// </summary>
    private bool IsOutOfBounce()
    {
        // Example: radius 5, centre at the origin, unit at distance 8.5; since 8.5 > 5 + 3, the
        // unit counts as out of bounds.
        return Vector3.Distance(myTransform.position, currentSwarmPosition) > (currentSwarmRadius + 3f);
    }

    private void CheckSwarmAnimation()
    {
        if (parentSwarm == null)
        {
            return;
        }

        // Any swarm animation other than Idle makes the unit run in the swarm's direction and
        // start flocking.
        if (parentSwarm.GetCurrentSwarmAnimation() != SwarmController.SwarmAnimation.Idle)
        {
            SetAnimation(SwarmController.SwarmAnimation.Move, parentSwarm.SwarmDirection, true);
            isFlocking = true;
        }
    }

    private void StartFlockingAfterCollect()
    {
        if (this.parentSwarm == null)
        {
            return;
        }

        // Refreshes the centre from the swarm's transform so the first bounds check after the
        // delay uses where the swarm is now.
        currentSwarmPosition = parentSwarm.transform.position;

        Vector3 relative = myTransform.position - currentSwarmPosition;

        relative.y = CurrentBoidType == BoidType.Catapult ? 1.4f : 3;

        initTime = false;

        if (parentSwarm.GetCurrentSwarmAnimation() != SwarmController.SwarmAnimation.Idle)
        {
            SetAnimation(SwarmController.SwarmAnimation.Move, parentSwarm.SwarmDirection);
        }

        isFlocking = true;
    }

    private void SetPosition()
    {
        // Target is swarm centre plus local offset; only y is overridden.
        moveToPosition = (currentSwarmPosition + CurrentLocalPosition);

        moveToPosition.y = CurrentBoidType == BoidType.Catapult ? 1.4f : 3;

        if (isFlocking || outOfSwarmBounce)
        {
            // The ease starts only for a unit not yet parented, and it records the world start
            // point.
            if (!isMoveInProgress && !IsParented)
            {
                isMoveInProgress = true;
                moveFromPosition = myTransform.position;
            }
        }

        if (isMoveInProgress)
        {
            if (moveProgress < 1f)
            {
                // Each call adds fixedDeltaTime / 2, so progress reaches 1 after 2 /
                // fixedDeltaTime calls; at 0.02 that is 100 calls, or 2 s of fixed steps.
                moveProgress += (Time.fixedDeltaTime / 2f);
            }
            else
            {
                // The call after progress reaches 1 parents the unit to the swarm, which needs
                // parentSwarm to be set.
                IsParented = true;
                transform.parent = parentSwarm.transform;
                isMoveInProgress = false;
            }
        }
        
        if (!IsParented && (isFlocking || outOfSwarmBounce))
        {
            if (isMoveInProgress)
            {
                // The sin(π/2 · p) factor eases out: at p = 0.5 the unit is about 0.707 of the way
                // from start to target.
                myTransform.position = Vector3.Lerp(moveFromPosition, moveToPosition, Mathf.Sin((Mathf.PI / 2) * moveProgress));
            }
            else
            {
                myTransform.position = Vector3.Lerp(myTransform.position, moveToPosition, Mathf.Sin((Mathf.PI / 2) * moveProgress));
            }
        }
    }


    /// <summary>
    /// Sets animations for the boid.
    /// </summary>
    /// <param name="swarmAnimation">Sets an animation enum to play</param>
    /// <param name="moveToDirection">Used for animations with looking direction.</param>
    /// <param name="forceMoving">Stored with the animation command and passed again when the boid is re-enabled.</param>
    public void SetAnimation(SwarmController.SwarmAnimation swarmAnimation, Vector3 moveToDirection, bool forceMoving = false)
    {
        // Recorded before any early return, so even a request that is not played now can be
        // replayed by OnEnable.
        this.LastAnimationCommand.SetAnimationCommand(swarmAnimation, moveToDirection, forceMoving);

        this.isAnimationCircleFinished = false;

        if (!this.IsActive && this.CurrentBoidType == BoidType.Soldier)
        {
            return;
        }

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // These four use sprite arrays and the Animate coroutine; every other animation goes to
        // the Animator branch below.
        if (swarmAnimation == SwarmController.SwarmAnimation.Idle || swarmAnimation == SwarmController.SwarmAnimation.Move
            || swarmAnimation == SwarmController.SwarmAnimation.RangeAttack || swarmAnimation == SwarmController.SwarmAnimation.Fight)
        {
            currentFrame = 0;

            if (this.BoidSpriteRenderer == null)
            {
                return;
            }

            switch(swarmAnimation)
            {
                case SwarmController.SwarmAnimation.Idle:
                    this.frames = this.idleSprites;
                    break;

                case SwarmController.SwarmAnimation.Fight:
                    this.frames = this.attackSprites;
                    // Attack sprites face right and are mirrored when the direction points toward
                    // negative x.
                    this.BoidSpriteRenderer.flipX = moveToDirection.x < 0;
                    break;

                case SwarmController.SwarmAnimation.Move:

                    // The direction is projected onto the XZ plane and measured from +Z.
                    // Vector2.Angle gives 0 to 180, and cross.z equals −x, so a leftward direction
                    // is mapped to 360 − angle; the result is a clockwise angle where (1, 0) gives
                    // 90 and (−1, 0) gives 270.
                    Vector2 up = new Vector2(0, 1);
                    Vector2 forward = new Vector2(this.LastAnimationCommand.MoveToDirection.x, this.LastAnimationCommand.MoveToDirection.z);
                    float angle = Vector2.Angle(up, forward);
                    Vector3 cross = Vector3.Cross(up, forward);
                    if (cross.z > 0)
                    {
                        angle = 360 - angle;
                    }

                    // Eight 45° sectors centred on multiples of 45°; the left-hand sectors reuse
                    // the right-hand sprites with flipX. Example: direction (1, 0, −1) gives 135°,
                    // so runningVerticalDownSprites is used unflipped.
                    if (angle >= 0 && angle < 22.5f)
                    {
                        this.frames = this.runningUpSprites;
                        this.BoidSpriteRenderer.flipX = false;
                    }
                    else if (angle >= 22.5f && angle < 67.5f)
                    {
                        this.frames = this.runningVerticalUpSprites;
                        this.BoidSpriteRenderer.flipX = false;
                    }
                    else if (angle >= 67.5f && angle < 112.5f)
                    {
                        this.frames = this.runningSprites;
                        this.BoidSpriteRenderer.flipX = false;
                    }
                    else if (angle >= 112.5f && angle < 157.5f)
                    {
                        this.frames = this.runningVerticalDownSprites;
                        this.BoidSpriteRenderer.flipX = false;
                    }
                    else if (angle >= 157.5f && angle < 202.5f)
                    {
                        this.frames = this.runningDownSprites;
                        this.BoidSpriteRenderer.flipX = false;
                    }
                    else if (angle >= 202.5f && angle < 247.5f)
                    {
                        this.frames = this.runningVerticalDownSprites;
                        this.BoidSpriteRenderer.flipX = true;
                    }
                    else if (angle >= 247.5f && angle < 292.5f)
                    {
                        this.frames = this.runningSprites;
                        this.BoidSpriteRenderer.flipX = true;
                    }
                    else if (angle >= 292.5f && angle < 337.5f)
                    {
                        this.frames = this.runningVerticalUpSprites;
                        this.BoidSpriteRenderer.flipX = true;
                    }
                    else if (angle >= 337.5f)
                    {
                        this.frames = this.runningUpSprites;
                        this.BoidSpriteRenderer.flipX = false;
                    }

                    // Random.Range with integer bounds excludes the upper one, so the start frame
                    // is between 0 and Length − 2.
                    this.currentFrame = Random.Range(0, this.frames.Length - 1);

                    break;

                case SwarmController.SwarmAnimation.RangeAttack:
                    this.frames = this.rangeAttackSprites;
                    break;
            }

            // Stops the previous loop so only one Animate coroutine drives the sprite.
            if (this.animateTask != null)
            {
                this.StopCoroutine(animateTask);
            }

            this.isAnimationCircleFinished = false;
            this.animateTask = this.Animate();
            this.StartCoroutine(animateTask);
        }
        else
        {
            if (this.animator == null)
            {
                return;
            }

            if (this.parentSwarm != null)
            {
                // Soldiers of a swarm that is not visible get no Animator playback at all.
                if (!this.parentSwarm.IsVisible && this.CurrentBoidType == BoidType.Soldier)
                {
                    this.animator.enabled = false;
                    return;
                }
            }

            this.animator.enabled = true;

            // Clears a pending replay and a queued running trigger; StopAllCoroutines also ends
            // the sprite loop and any earlier DisableAnimatorTask, so the 1.5 s timer below starts
            // fresh.
            this.CancelInvoke("PlayNextAnimation");
            this.animator.ResetTrigger("StartRunning");
            StopAllCoroutines();

            switch (swarmAnimation)
            {
                case SwarmController.SwarmAnimation.BoidDeath:
                    animator.SetTrigger("StartDeath");
                    animator.SetFloat("IndexDeath", deathAnimationVariance[Random.Range(0, 4)]);

                    if (CurrentBoidType != BoidType.Hero)
                    {
                        isFlocking = false;
                    }
                    break;
                case SwarmController.SwarmAnimation.Collect:
                    isFlocking = false;
                    animator.SetTrigger("StartCollect");
                    break;
                default:
                    break;
            }

            if (swarmAnimation != SwarmController.SwarmAnimation.RangeAttack && swarmAnimation != SwarmController.SwarmAnimation.Fight)
            {
                lastAnimation = swarmAnimation;
                lastDirection = moveToDirection;
            }

            // Started by name; the Animator is switched off 1.5 s after each Animator-driven
            // animation.
            StartCoroutine("DisableAnimatorTask");
        }
    }

    #endregion

    /// <summary>
    /// Ease parameter from 0 up to at least 1; both Init overloads reset it to 0.
    /// </summary>
    private float moveProgress;

    private bool isMoveInProgress;

    private Vector3 moveFromPosition;

    private int currentFrame;
    /// <summary>
    /// Holds the index last drawn, so a sprite is only assigned when the index changes.
    /// </summary>
    private int prevFrame;

    private Transform myTransform;

    private Sprite[] frames;

    /// <summary>
    /// Handle to the running Animate loop, kept so SetAnimation can stop it.
    /// </summary>
    private IEnumerator animateTask;

    /// <summary>
    /// Every 0.0762 s shows one frame. Example with 4 frames: at index 3 it shows frames[3] and
    /// moves to 4; on the next tick 4 &gt; 3, so the index wraps to 0 and the cycle is marked
    /// finished. A finished Fight then switches to Move, and a finished RangeAttack goes to Idle if
    /// the swarm is at its target or to Move otherwise; Idle and Move keep looping.
    /// </summary>
    private IEnumerator Animate()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.0762f);

            if (this.currentFrame > this.frames.Length - 1)
            {
                this.currentFrame = 0;
                this.isAnimationCircleFinished = true;
            }

            if (this.currentFrame != this.prevFrame)
            {
                this.BoidSpriteRenderer.sprite = frames[this.currentFrame];
                this.prevFrame = this.currentFrame;
            }

            this.currentFrame++;

            if (this.isAnimationCircleFinished)
            {
                if (this.LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.Fight)
                {
                    this.SetAnimation(SwarmController.SwarmAnimation.Move, this.LastAnimationCommand.MoveToDirection);
                }
                else if (this.LastAnimationCommand.SwarmAnimation == SwarmController.SwarmAnimation.RangeAttack)
                {
                    if (this.parentSwarm != null && this.parentSwarm.SwarmAtTarget)
                    {
                        this.SetAnimation(SwarmController.SwarmAnimation.Idle, this.LastAnimationCommand.MoveToDirection);
                    }
                    else
                    {
                        this.SetAnimation(SwarmController.SwarmAnimation.Move, this.LastAnimationCommand.MoveToDirection);
                    }
                }
            }
        }
    }

    private IEnumerator DisableAnimatorTask()
    {
        yield return new WaitForSeconds(1.5f);
        // Turns the Animator off after the delay; StopAllCoroutines in SetAnimation cancels a
        // pending one.
        animator.enabled = false;
    }

}
