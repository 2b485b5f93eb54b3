/*
 * Copies per-frame movement values from AnimInputs into the Animator's parameters each frame, and
 * publishes the current base-layer state back to AnimInputs so PlayerController can tell which
 * animation is playing. While enabled it listens on EventManager: the aiming toggle re-sets the
 * two mode bools, and jump, landing and falling events fire networked triggers chosen from
 * PlayerStateMachine.playerState at the moment of the event. For landings it also picks soft or
 * hard from how long the fall lasted, and may set the player state itself.
 */
using UnityEngine;
using Mirror;

public class AnimationController : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private NetworkAnimator networkAnimator;

    [SerializeField]
    private float _fallCheckDelay = 0.2f;

    [SerializeField]
    private float _hardLandingFallCheckDelay = 0.3f;

    /// <summary>
    /// Events in this array re-run SetAnimatorMode; events in the next array run
    /// TriggerAnimatorState.
    /// </summary>
    private string[] AnimatorModeChangeTriggers = { Events.TOGGLE_AIMING_MODE };

    private string[] AnimatorStateChangeTriggers = 
    { 
        Events.JUMP, 
        Events.LANDING, 
        Events.FALLING 
    };

    void Start()
    {
        // Sets the mode bools once so the Animator matches the starting mode before any toggle
        // event arrives.
        SetAnimatorMode();
    }

    void Update()
    {
        animator.SetBool("isGrounded", AnimInputs.isGrounded);
        animator.SetFloat("fallTime", AnimInputs.fallTime);
        animator.SetFloat("walkSpeedMultiplier", AnimInputs.walkSpeedMultiplier);
        animator.SetFloat("Velocity", AnimInputs.Velocity);
        animator.SetFloat("VelocityX", AnimInputs.VelocityX);
        animator.SetFloat("VelocityZ", AnimInputs.VelocityZ);
        // Read after the parameters are set; PlayerController's landing branch polls this to see
        // when the landing clip starts and ends.
        AnimInputs.animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
    }

    private void OnEnable()
    {
        foreach (string trigger in AnimatorModeChangeTriggers)
        {
            EventManager.StartListening(trigger, SetAnimatorMode);
        }

        foreach (string trigger in AnimatorStateChangeTriggers)
        {
            EventManager.StartListening(trigger, TriggerAnimatorState);
        }
    }

    /// <summary>
    /// Removes exactly the listeners OnEnable added, so a disabled controller no longer reacts to
    /// these events.
    /// </summary>
    private void OnDisable()
    {
        foreach (string trigger in AnimatorModeChangeTriggers)
        {
            EventManager.StopListening(trigger, SetAnimatorMode);
        }

        foreach (string trigger in AnimatorStateChangeTriggers)
        {
            EventManager.StopListening(trigger, TriggerAnimatorState);
        }
    }

    /// <summary>
    /// Any mode other than aiming, including battle, takes the else branch and sets the explore
    /// bools.
    /// </summary>
    private void SetAnimatorMode()
    {
        // there are only two modes in the animator (explore and aiming)
        if (PlayerStateMachine.playerMode == PlayerStateMachine.PlayerMode.aiming)
        {
            animator.SetBool("PlayerModeExplore", false);
            animator.SetBool("PlayerModeAiming", true);
        }
        else 
        {
            animator.SetBool("PlayerModeExplore", true);
            animator.SetBool("PlayerModeAiming", false);            
        }
    }

    /// <summary>
    /// Relies on the caller setting playerState before raising the event, as PlayerController does
    /// for falling and landing; moveCycle and jumping both fall to the default Jump trigger.
    /// </summary>
    private void TriggerAnimatorState()
    {
        switch (PlayerStateMachine.playerState)
        {
            case PlayerStateMachine.PlayerState.falling:
                networkAnimator.SetTrigger("falling");
                break;
            case PlayerStateMachine.PlayerState.landing:
                TriggerLanding();
                break;
            default:
                networkAnimator.SetTrigger("Jump");
                break;
        }
    }

    /// <summary>
    /// With the default delays of 0.2 and 0.3, a fallTime of 0.1 returns straight to moveCycle with
    /// no trigger, 0.25 plays softLanding, and 0.5 plays hardLanding.
    /// </summary>
    private void TriggerLanding()
    {
        if (AnimInputs.fallTime < _fallCheckDelay)
        {
            // No landing clip is triggered here, so PlayerController's landing branch is left
            // before it waits on an animation.
            PlayerStateMachine.SetState(PlayerStateMachine.PlayerState.moveCycle);
        }
        else if (AnimInputs.fallTime < _hardLandingFallCheckDelay)
        {
            // Keeps the state at landing, so PlayerController waits for the SoftLanding or
            // HardLanding clip to finish.
            PlayerStateMachine.SetState(PlayerStateMachine.PlayerState.landing);
            networkAnimator.SetTrigger("softLanding");
        }
        else
        {
            PlayerStateMachine.SetState(PlayerStateMachine.PlayerState.landing);
            networkAnimator.SetTrigger("hardLanding");
        }
    }
}
