#if PC_SIDE
using QuaneRel.Logic;
#endif

#if BOT_SIDE
using QuaneRel.Logic;
#endif


namespace QuaneRel.Shared
{
    public class AnglePacker
    {
        public static ushort Pack(float angle)
        {
            while (angle < 0)
            {
                angle += 360;
            }
            while (angle > 360)
            {
                angle -= 360;
            }
            return (ushort)(angle / 360f * 65534f);
        }

        public static float Unpack(ushort angle)
        {
            return angle / 65534f * 360;
        }
    }
}
