/*
 * Adds predicate-based removal to Iesi sets, returning how many elements were removed.
 */
namespace QuaneRel.Client {
    using System;
    using System.Collections.Generic;

    public static class SetExtensions {
        public static int RemoveWhere<T>(this Iesi.Collections.Generic.ISet<T> set, Predicate<T> predicate) {
            if (set == null) throw new ArgumentNullException(nameof(set));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            // Matches are collected during enumeration and removed afterwards, so the set is not
            // modified while it is being enumerated. The list is allocated only on the first
            // match, and 0 is returned when nothing matches.
            List<T> itemsToRemove = null;
            foreach (var item in set) {
                if (!predicate(item)) continue;
                if (itemsToRemove == null) itemsToRemove = new List<T>();
                itemsToRemove.Add(item);
            }
            if (itemsToRemove == null) return 0;
            for (var i = 0; i < itemsToRemove.Count; i++) set.Remove(itemsToRemove[i]);
            return itemsToRemove.Count;
        }

        public static int RemoveWhere<T>(this Iesi.Collections.Generic.ISet<T> set, Predicate<T> predicate, Action<T> action) {
            if (set == null) throw new ArgumentNullException(nameof(set));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            // The action runs on each matching element during the scan, before any element is
            // removed.
            return RemoveWhere(set, (el) => {
                if (predicate(el)) {
                    action(el);
                    return true;
                }
                return false;
            });
        }
    }
}
