/*
 * Loads Database assets from Resources by path and keeps each in a per-instance cache, so later
 * requests for the same path skip loading.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Databases.Base;
using QuaneRel.Databases.TalentsEffects;
using UnityEngine;

namespace Databases
{
    public class DatabaseProvider
    {
        public const string TALENTS_DB = "GameEntities/Databases/TalentsEffectsDatabase";

        private readonly Dictionary<string, Database> _databases;

        public DatabaseProvider()
        {
            _databases = new Dictionary<string, Database>();
        }

        public Database GetDatabase(string path)
        {
            Database database;
            if (_databases.TryGetValue(path, out database)) return database;

            database = (Database) Resources.Load(path);

            // A missing asset throws and is not cached, so a later call with that path tries
            // loading it again.
            if (database == null) throw new ArgumentException("Database was not found by path " + path);

            _databases.Add(path, database);
            return database;
        }
    }
}
