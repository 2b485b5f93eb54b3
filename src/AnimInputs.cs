/*
 * Static values shared each frame between PlayerController, which writes them, and
 * AnimationController, which feeds them to the Animator.
 */
using UnityEngine;

public static class AnimInputs 
{
    public static AnimatorStateInfo animatorStateInfo;
    public static bool isGrounded = false;
    public static float fallTime = 0;
    public static float walkSpeedMultiplier = 1;
    public static float Velocity = 0;
    public static float VelocityX = 0;
    public static float VelocityZ = 0;
}
