/*
 * Movement request with position, velocity and a yaw angle packed into a ushort; Timestamp carries
 * no DataMember code, unlike the other three.
 */
using SlimMath;

namespace QuaneRel.Operations.Game
{
	public class MoveRequest : Operation
	{
		[DataMember(Code = 0)]
		public SlimVector3 Position { get; set; }

		public int Timestamp { get; set; }

		[DataMember(Code = 2)]
		public SlimVector3 Velocity { get; set; }

		[DataMember(Code = 4)]
		public ushort YAngle { get; set; }

		public MoveRequest()
		{
		}
	}
}
