/*
 * Serializable holder that carries an array of store package dynamic entries alongside an array of
 * user accounting records.
 */
using System;
using AqlaSerializer;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Common.Shared
{
    /// <summary>
    /// Динамические внутриигровые данные для управления игрока
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Common)]
    public class StoreDynamicData
    {
        public StorePackageDynamic[] DynamicData { get; set; }
        public StoreUserAccounting[] UserAccountings { get; set; }
    }
}
