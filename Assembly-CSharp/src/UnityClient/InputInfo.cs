namespace UnityClient
{
    /// <summary>
    /// One reading of the player's input: what was pressed, where the hero should go and how fast,
    /// and the turn angle.
    /// </summary>
    public class InputInfo
    {
        public InputInfo()
            : this(InputType.NONE)
        {
        }

        public InputInfo(InputType inputType)
            : this(inputType, 0f)
        {
        }

        public InputInfo(InputType inputType, float angle)
        {
            InputType = inputType;
            Angle = angle;
            MovementType = MovementType.Stop;
        }

        public InputType InputType { get; set; }

        public MovementType MovementType { get; set; }

        /// <summary>
        /// Share of the full speed, negative when moving backward.
        /// </summary>
        public float SpeedCoef { get; set; }

        public float Angle { get; set; }
    }
}
