/*
 * Anything with a visibility flag that can be read and set.
 */
namespace UnityClient
{
	public interface IVisible
	{
		bool Visible { get; set; }
	}
}
