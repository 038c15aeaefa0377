/*
 * Three weight grades for heroes: hard, mid and soft.
 */
namespace UnityClient.Heroes.Models
{
	public enum WeightType
	{
		Hard,
		Mid,
		Soft
	}
}
