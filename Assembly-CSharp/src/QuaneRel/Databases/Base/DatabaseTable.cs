/*
 * Stores one type of entry as a serialized array, enumerates the entries as IDatabaseEntity, and
 * reports an entry's id as its array index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace QuaneRel.Databases.Base
{
    public class DatabaseTable<T> : ScriptableObject, IDatabaseTable where T : IDatabaseEntity{
        [SerializeField]
        private T[] _entities;
        public bool Empty { get { return _entities == null || _entities.Length == 0; } }

        public Type EntitiesType { get { return typeof (T); } }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _entities.GetEnumerator();
        }

        public IEnumerator<IDatabaseEntity> GetEnumerator()
        {
            return _entities.Cast<IDatabaseEntity>().GetEnumerator();
        }

        public int GetEnityId(IDatabaseEntity entity){
            if (_entities == null || _entities.Length == 0) return -1;
            // Only an exact T match counts; otherwise, or for an empty table, the result is -1.
            // Array.IndexOf compares with Equals, so equal entries share the first one's index.
            if (entity.GetType() != typeof(T)) return -1;

            return Array.IndexOf(_entities, entity);
        }
    }
}
