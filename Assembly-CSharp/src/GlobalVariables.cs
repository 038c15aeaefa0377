/// <summary>
/// Static tuning values for movement and input; SideMoveSpeed is a compile-time constant equal to
/// 500.
/// </summary>
public class GlobalVariables
{
	public static readonly float SwypeDistance = 10;
	public static readonly float Gravity = 250f;	// default gravity
	
	//JUMP
	public static float JumpSpeed = 4f;
	public static float ForwardSpeed = 2f; 			// movement speed forward

	public const float SideMoveSpeed = 2000f * .25f;
	
	public static int FramesRotation180Deg = 6;
}
