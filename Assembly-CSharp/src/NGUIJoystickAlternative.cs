/// <summary>
/// Second on-screen stick of the match view; it behaves like NGUIJoystick.
/// </summary>
public class NGUIJoystickAlternative : NGUIJoystick
{
}
