/*
 * Names a statistics counter by integer Id and stores nothing else.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class StatisticsCounter
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }
    }
}
