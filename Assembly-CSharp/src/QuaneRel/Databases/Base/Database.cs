/*
 * Holds a set of table assets and answers lookups by entity type. Each query picks the first table
 * whose entry type matches exactly and throws ArgumentException when none does. An entity's id is
 * its position in its table, so id 2 returns the third entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuaneRel.Databases.Base
{
    public sealed class Database : ScriptableObject{
        [SerializeField] 
        private UnityEngine.Object[] _tables;

        public T GetEntity<T>(int id) where T : IDatabaseEntity{
            var entity = GetEntity(id, typeof(T));
            // A missing id yields null from the table scan, which becomes default(T) here instead
            // of an exception.
            return entity != null ? (T) entity : default(T);
        }

        public T GetEntity<T>(Func<T, bool> predicate) where T : IDatabaseEntity{
            var table = _tables.Select(t => (IDatabaseTable) t).FirstOrDefault(t => t != null && t.EntitiesType == typeof(T));
            if (table == null) throw new ArgumentException("Database has no such table");

            // Returns default(T) when no entry matches the predicate; only a missing table throws.
            return table.Cast<T>().FirstOrDefault(predicate);
        }

        public IDatabaseEntity GetEntity(int id, Type entityType){
            var table = _tables.Select(t => (IDatabaseTable) t).FirstOrDefault(t => t.EntitiesType == entityType);
            if (table == null) throw new ArgumentException("Database has no such table", "entityType");

            return table.FirstOrDefault(e => table.GetEnityId(e) == id);
        }

        public IEnumerable<T> GetEntities<T>() where T : IDatabaseEntity{
            return GetEntities(typeof(T)).Cast<T>();
        }

        public IEnumerable<IDatabaseEntity> GetEntities(Type entityType){
            var table = _tables.Select(t => (IDatabaseTable) t).FirstOrDefault(t => t.EntitiesType == entityType);
            if (table == null) throw new ArgumentException("Has no such table", "entityType");

            return table;
        }

        public IEnumerable<T> GetEntities<T>(Func<T, bool> predicate) where T : IDatabaseEntity{
            return GetEntities<T>().Where(predicate);
        }
    }
}
