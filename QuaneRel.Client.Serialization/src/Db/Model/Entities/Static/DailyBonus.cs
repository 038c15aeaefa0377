/*
 * Describes the bonus for one Day. It holds a Reward reference, flat Coins, Gold and XP amounts,
 * and a set of chest entries, each of which points back to its DailyBonus.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    using Iesi.Collections.Generic;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class DailyBonus
    {
        public virtual int Day { get; set; }

        public virtual Reward Reward { get; set; }

        public virtual ISet<DailyBonusChestContent> ChestContent
        {
            get
            {
                return this._chestContent;
            }
            set
            {
                this._chestContent = value;
            }
        }

        /// <summary>
        /// Initialised to an empty HashedSet, so ChestContent is non-null until a setter stores
        /// null.
        /// </summary>
        private ISet<DailyBonusChestContent> _chestContent = new HashedSet<DailyBonusChestContent>();

        public virtual int Coins { get; set; }

        public virtual int Gold { get; set; }

        public virtual int XP { get; set; }
    }
}
