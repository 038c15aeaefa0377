/*
 * Groups an array of BasicBuffSettings under an Id. It carries only the AqlaSerializer attribute,
 * not [Serializable].
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using QuaneRel.Common;
    using QuaneRel.Db.Model.BuffSettings;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3)]
    public class ReusableBuff
    {
        public virtual int Id { get; set; }

        [IgnoreDbMapping]
        public virtual BasicBuffSettings[] Buffs { get; set; }
    }
}
