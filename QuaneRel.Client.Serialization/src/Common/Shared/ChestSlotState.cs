using AqlaSerializer;
using QuaneRel.Db.Model.Entities;
using System;

namespace QuaneRel.Common.Shared
{
    /// <summary>
    /// Состояние слота сундука
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = AModelId.Common)]
    public class ChestSlotState
    {
        public int Id { get; set; }

        public int AbilityId { get; set; }

        /// <summary>
        /// Реальная редкость карточки для слота в сундуке
        /// которая может отличаться от CardRarityWeight.RarityId
        /// за счет упавших ранее внутри сундука новой/симметричной или полной абилки
        /// или цифрока начиная с которой слот таких абилок не получает
        /// </summary>
        public int RarityId { get; set; }

        public int Count { get; set; }

        public SlotFillInStateEnum State { get; set; }

        public override string ToString()
        {
            return string.Format("CSS: i:{0} r:{1} a:{2} c:{3}, s:{4}", Id, RarityId, AbilityId, Count, State);
        }
    }
}
