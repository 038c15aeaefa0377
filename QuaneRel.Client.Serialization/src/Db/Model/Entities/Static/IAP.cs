namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    using QuaneRel.Common;

    /// <summary>
    /// In-app purchase definition.
    /// </summary>
    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class IAP
    {
        private string _id;

        public virtual string ShortId { get; set; }

        /// <summary>
        /// Get if it is null the id is equal by shortId.
        /// </summary>
        public virtual string Id { get { return this._id ?? this.ShortId; } set { this._id = value; } }

        public virtual int OfferAdditionalPotionSlots { get; set; }

        public virtual IAPTypeEnum IapType { get; set; }

        /// <summary>
        /// Carried for serialization only and kept out of database mapping.
        /// </summary>
        [IgnoreDbMapping]
        public virtual ClassNewTier UnlockClassTier { get; set; }
    }
}
