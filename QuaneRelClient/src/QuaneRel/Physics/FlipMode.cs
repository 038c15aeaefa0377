/*
 * Lists the three flip modes available to the physics namespace.
 */
namespace QuaneRel.Physics
{
	public enum FlipMode { From3DsMaxYZFlipped, From3DsMax, None }
}
