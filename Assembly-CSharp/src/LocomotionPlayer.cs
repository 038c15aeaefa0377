/*
 * Drives an Animator through Locomotion from player input each frame. The keyboard or gamepad axes
 * take priority, and the NGUIJoystick position is used only when both axes are exactly zero.
 * Handle turns the input into a speed between 0 and 1 and a signed direction between -1 and 1,
 * relative to the camera's flattened forward. Update scales these by 6 and 180 before calling
 * Locomotion.Do.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class LocomotionPlayer : MonoBehaviour
{
    protected Animator animator;

    private float speed;
    private float direction;
    private Locomotion locomotion;

    public NGUIJoystick joystick;

    void Start()
    {
        animator = GetComponent<Animator>();
        locomotion = new Locomotion(animator);
    }

    void Update()
    {
        // Skips the frame when there is no Animator or no camera tagged MainCamera.
        if (animator && Camera.main)
        {
            float inputHorizontal = Input.GetAxis("Horizontal");
            float inputVertical = Input.GetAxis("Vertical");

            if (inputHorizontal == 0 && inputVertical == 0)
            {
                inputHorizontal = joystick.position.x;
                inputVertical = joystick.position.y;
            }

            Handle(transform, Camera.main.transform, ref speed, ref direction, inputHorizontal, inputVertical);

            locomotion.Do(speed * 6, direction * 180f);
        }
    }

    public static void Handle(Transform root, Transform camera, ref float speed, ref float direction, float horizontal, float vertical)
    {
        Vector3 forward = root.forward;
        // create a Vector3 for the directional input values
        Vector3 directional = new Vector3(horizontal, 0f, vertical);

        // get the camera forward and eliminate any tilting by setting y to 0
        Vector3 inputForward = camera.forward;
        // Flattening removes camera pitch, so looking down does not shorten forward movement.
        inputForward.y = 0f;

        // This rotation maps world forward onto the camera's flat forward, so pushing "up" moves
        // away from the camera.
        Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, inputForward);

        // adjust the input so that is relative to the rotation
        Vector3 move = rotation * directional;

        Vector2 temp = new Vector2(horizontal, vertical);

        // A diagonal input of (1,1) has magnitude 1.414 and is clamped to 1.
        speed = Mathf.Clamp(temp.magnitude, 0f, 1f);

        // Below 0.01 the input counts as none and direction is 0. Otherwise the angle from facing
        // to move is divided by 180 and signed by the cross product's y. A move 90 degrees to the
        // right gives cross.y = 1, so direction is +0.5 and Update passes 90.
        if (speed > 0.01f)
        {
            var cross = Vector3.Cross(forward, move);
            direction = Vector3.Angle(forward, move) / 180f * (cross.y < 0 ? -1 : 1);
        }
        else
        {
            direction = 0;
        }
    }
}
