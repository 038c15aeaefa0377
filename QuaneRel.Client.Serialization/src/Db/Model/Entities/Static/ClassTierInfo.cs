/*
 * Groups a set of character classes under an integer Id. The set starts as an empty Iesi
 * HashedSet, so it is not null after construction.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    using Iesi.Collections.Generic;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class ClassTierInfo
    {
        public virtual int Id { get; set; }

        public virtual ISet<CharacterClass> Characters { get; set; }
            = new HashedSet<CharacterClass>();
    }
}
