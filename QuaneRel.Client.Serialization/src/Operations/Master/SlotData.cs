/*
 * Serializable slot in the master model, holding a user's published info and a class id.
 */
using System;
using QuaneRel.Db.Model.Entities;
using AqlaSerializer;

namespace QuaneRel.Operations.Master
{
    [Serializable]
    [SerializableType(ModelId = (AModelId)ModelIds.Master)]
    public class SlotData
    {
        public User.PublishedInfo User { get; set; }
        public int ClassId { get; set; }

        /// <summary>
        /// A slot counts as a bot when its user info is not valid.
        /// </summary>
        public bool IsBot
        {
            get { return !User.IsValid; }
        }

        /// <summary>
        /// Copies the class id from the user's selected character.
        /// </summary>
        public SlotData(User.PublishedInfo user)
        {
            User = user;
            ClassId = user.SelectedCharacter.ClassId;
        }

        /// <summary>
        /// Leaves User null, so only ClassId is set.
        /// </summary>
        public SlotData(int classId)
        {
            ClassId = classId;
        }

        public SlotData()
        {
        }

        public override string ToString()
        {
            return string.Format("Slot (Class={0}, UID={1}, IsBot={2})", ClassId, User.Id, IsBot);
        }
    }
}
