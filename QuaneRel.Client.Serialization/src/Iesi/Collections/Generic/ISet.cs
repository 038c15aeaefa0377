/*
 * Generic set contract on top of ICollection, with set algebra that returns ISet results and bulk
 * add, remove and retain that report their outcome as bool.
 */
using System;
using System.Collections.Generic;

namespace Iesi.Collections.Generic
{
	/// <summary>
	/// Generic ISet.
	/// </summary>
	public interface ISet<T>: ICollection<T>, ICloneable
	{
		bool IsEmpty { get;}

		ISet<T> Union(ISet<T> a);

		ISet<T> Intersect(ISet<T> a);

		ISet<T> Minus(ISet<T> a);

		ISet<T> ExclusiveOr(ISet<T> a);

		bool ContainsAll(ICollection<T> c);
		
		/// <summary>
		/// Returns bool, unlike ICollection&lt;T&gt;.Add, which returns void.
		/// </summary>
		bool Add(T o);

		bool AddAll(ICollection<T> c);
		
		bool RemoveAll(ICollection<T> c);

		bool RetainAll(ICollection<T> c);
	}
}
