/*
 * Non-generic set contract over ICollection and ICloneable, adding set algebra, membership and
 * bulk changes.
 */
using System;
using System.Collections;

namespace Iesi.Collections
{
	public interface ISet : ICollection, ICloneable
	{
		bool IsEmpty { get; }

		ISet Union(ISet a);

		ISet Intersect(ISet a);

		ISet Minus(ISet a);

		ISet ExclusiveOr(ISet a);

		/// <summary>
		/// Declared here because non-generic ICollection has no Contains, Add, Remove or Clear.
		/// </summary>
		bool Contains(object o);

		bool ContainsAll(ICollection c);

		bool Add(object o);

		bool AddAll(ICollection c);

		bool Remove(object o);

		bool RemoveAll(ICollection c);
		bool RetainAll(ICollection c);
		void Clear();
	}
}
