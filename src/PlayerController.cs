/*
 * Moves the local character each frame with a CharacterController, running a state cycle held in
 * PlayerStateMachine: moveCycle reads input and turns the model, falling measures airtime, and
 * landing waits for a landing animation to start and then finish before returning to moveCycle.
 * Gravity builds a vertical velocity that is combined with the horizontal move each frame, except
 * while landing. Results reach the Animator through AnimInputs, and state changes are announced
 * through EventManager so AnimationController can fire triggers. A JUMP event adds upward
 * velocity, and a coroutine restores moveCycle once the character is grounded again.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public float speed = 3;
    public float turnSpeed = 10;
	public float gravity = -20;
    public float jumpHeight = 1;
	public float groundedDistance = 1.1f;

	// Reserve some memory for later
    private Vector3 moveDirection = Vector3.zero;     
    private Vector3 cameraRight = Vector3.zero;
    private Vector3 cameraForward = Vector3.zero;       
    /// <summary>
    /// Angle in degrees below which the turn snaps to the target rotation.
    /// </summary>
    private float rotationFinishThreshold = 1;    

    private CharacterController characterController;

    /// <summary>
    /// Holds the Time.time at which falling began, not a duration.
    /// </summary>
    private float timeSinceFall = 0;
    private float moveAnimationSpeed = 0;

    private bool updateRotation = false;
    private Quaternion desiredRotation;
    /// <summary>
    /// Splits the landing wait into two phases: first until a landing clip starts, then until it
    /// ends.
    /// </summary>
    private bool landingAnimationFound = false;

    private float fallVelocity = 0;

    private void OnEnable()
    {
        EventManager.StartListening(Events.JUMP, JumpFunction);
    }

    private void OnDisable()
    {
        EventManager.StopListening(Events.JUMP, JumpFunction);
    }

    [Client]
    void Start()
    {
        characterController = GetComponent<CharacterController>();
        PlayerStateMachine.SetMode(PlayerStateMachine.PlayerMode.explore);
    }

    [Client]
    void Update()
    {
        if (characterController.isGrounded && !PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.jumping))
        {
            // Clearing this on the ground stops gravity from piling up while standing; without it
            // the value would keep falling by gravity times deltaTime every frame.
            fallVelocity = 0;
        }

        if (PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.moveCycle))
        {
            AnimInputs.walkSpeedMultiplier = 1f;
            AnimInputs.fallTime = 0;
            // The ray starts at the transform and reaches groundedDistance downward, so walking
            // off a ledge higher than that switches to falling.
            if (CloseToGround())
            {
                MovementFunction();
                UpdateRotation();
            }
            else
            {
                PlayerStateMachine.SetState(PlayerStateMachine.PlayerState.falling);
                timeSinceFall = Time.time;
                EventManager.TriggerEvent(Events.FALLING);
            }
        }
        else if (PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.falling))
        {
            AnimInputs.walkSpeedMultiplier = 0f;
            // For example, a fall that began at 10.0 and is read at 10.25 gives 0.25, which
            // AnimationController treats as a soft landing with its default delays.
            AnimInputs.fallTime = Time.time - timeSinceFall;
            if (characterController.isGrounded)
            {
                // The state must be set before the event, because AnimationController's handler
                // reads playerState to choose the trigger.
                PlayerStateMachine.SetState(PlayerStateMachine.PlayerState.landing);
                EventManager.TriggerEvent(Events.LANDING);
            }
        }
        else if (PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.landing))
        {
            // The landing trigger reaches the Animator a frame or more later; without this first
            // phase the check below would pass at once and end landing before the clip plays.
            if (!landingAnimationFound)
            {
                if (AnimInputs.animatorStateInfo.IsName("HardLanding") || AnimInputs.animatorStateInfo.IsName("SoftLanding"))
                {
                    landingAnimationFound = true;
                }
            }
            else 
            {
                if (!AnimInputs.animatorStateInfo.IsName("HardLanding") && !AnimInputs.animatorStateInfo.IsName("SoftLanding"))
                {
                    landingAnimationFound = false;
                    PlayerStateMachine.SetState(PlayerStateMachine.PlayerState.moveCycle);
                }
            }
        }

        // With gravity -20 and a deltaTime of 0.02, vertical speed drops by 0.4 units per second
        // each frame.
        fallVelocity += gravity * Time.deltaTime;
		moveDirection.y = fallVelocity;

        if (!PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.landing))
        {
            // Only the horizontal part is scaled by speed; the vertical part is already a velocity
            // in units per second.
            characterController.Move(new Vector3(moveDirection.x * speed, moveDirection.y, moveDirection.z * speed) * Time.deltaTime);
        }

        AnimInputs.isGrounded = characterController.isGrounded;
    }

    bool CloseToGround()
    {
        return Physics.Raycast(transform.position, Vector3.down, groundedDistance);
    }

    void MovementFunction()
    {
        Vector2 moveInput;
        
        if (GameState.Instance.menuState)
        {
            moveInput = new Vector2(0f, 0f);
        }
        else
        {
            moveInput = PlayerInputs.movementInput;
        }

        // Input (0.3, -0.8) gives a target of 0.8.
        var targetMoveSpeed = Mathf.Max(Mathf.Abs(moveInput.x), Mathf.Abs(moveInput.y));
        // A fixed step per frame, so going from 0 to 1 takes 100 frames regardless of frame time.
        var delta = .01f;
        
        if (targetMoveSpeed > moveAnimationSpeed)
        {
            // The clamp stops the value from overshooting the target on the last step; the branch
            // below does the same when slowing down.
            moveAnimationSpeed = Mathf.Clamp(moveAnimationSpeed + delta, 0, targetMoveSpeed);
        }
        else if (targetMoveSpeed < moveAnimationSpeed)
        {
            moveAnimationSpeed = Mathf.Clamp(moveAnimationSpeed - delta, targetMoveSpeed, 1);
        }

        AnimInputs.Velocity = moveAnimationSpeed;
        AnimInputs.VelocityX = moveInput.x;
        AnimInputs.VelocityZ = moveInput.y;

        cameraForward = PlayerInputs.mainCameraTransform.forward;
        cameraRight = PlayerInputs.mainCameraTransform.right;

        // Flattening and then normalizing keeps ground speed the same whether the camera looks
        // level, up or down.
        cameraForward.y = 0;
        cameraRight.y = 0;

        cameraForward = cameraForward.normalized;
        cameraRight = cameraRight.normalized;

        moveDirection = moveInput.y * cameraForward + moveInput.x * cameraRight;

        // Turning is only requested when there is horizontal movement, so LookRotation is never
        // given a zero vector here and explore mode keeps its last facing when idle.
        if (moveDirection.x != 0 || moveDirection.z != 0)
        {
            if (PlayerStateMachine.IsMode(PlayerStateMachine.PlayerMode.explore))
            {
                desiredRotation = Quaternion.LookRotation(moveDirection);
                updateRotation = true;
            }
        }
        // In aiming the model faces the camera's flattened forward even while standing still.
        if (PlayerStateMachine.IsMode(PlayerStateMachine.PlayerMode.aiming))
        {
            desiredRotation = Quaternion.LookRotation(cameraForward);
            updateRotation = true;
        }
    }

    void UpdateRotation()
    {
        if (!updateRotation) { return; }
        
        // Each frame covers a fraction deltaTime times turnSpeed of the remaining turn, for
        // example 0.02 times 10 is 20 percent, and the threshold check ends the slow tail.
        transform.rotation = Quaternion.Lerp(transform.rotation, desiredRotation, Time.deltaTime * turnSpeed);        
        if (Mathf.Abs(Quaternion.Angle(transform.rotation, desiredRotation)) < rotationFinishThreshold) {
            transform.rotation = desiredRotation;
        }
        // Cleared so a turn only happens in frames where MovementFunction requests one again.
        updateRotation = false;
    }

    void JumpFunction()
    {
        // Launch speed is the square root of 2 times height times gravity magnitude: a height of 1
        // with gravity -20 gives about 6.32.
        fallVelocity += Mathf.Sqrt(jumpHeight * -2 * gravity);
        StartCoroutine("Jumping");
    }

    IEnumerator Jumping()
    {
        // Skips the jump frame, when isGrounded can still be true from before takeoff and would
        // end the wait at once.
        yield return null;    
        yield return new WaitUntil(() => characterController.isGrounded == true);
        PlayerStateMachine.SetState(PlayerStateMachine.PlayerState.moveCycle);
        yield return null;
    }
}
