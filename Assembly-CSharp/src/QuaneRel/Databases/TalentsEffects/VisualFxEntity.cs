using System;
using QuaneRel.Databases.Base;
using UnityEngine;

namespace QuaneRel.Databases.TalentsEffects
{
    /// <summary>
    /// A visual effect prefab; hidden ones are shown only to the owner's side.
    /// </summary>
    [Serializable]
    public struct VisualFxEntity : IDatabaseEntity
    {
        public int Id;
        public string Alias;
        public GameObject Prefab;
        public bool HidenFromEnemies;
    }
}
