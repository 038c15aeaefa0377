/*
 * Adds a helper that zeroes a stopwatch, starts it again and returns the same instance, so calls
 * can be chained.
 */
namespace QuaneRel.Client
{
	using System.Diagnostics;

	using QuaneRel.Db.Model.Entities;
	using QuaneRel.Db.Model.Entities.Static;

	public static class SharedExtensions
	{
		public static Stopwatch RestartWatch(this Stopwatch watch)
		{
			if (watch == null) throw new System.NullReferenceException(nameof(watch));
			watch.Reset();
			watch.Start();
			return watch;
		}
	}
}
