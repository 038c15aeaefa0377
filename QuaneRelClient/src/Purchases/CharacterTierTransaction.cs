/*
 * After a successful tier purchase, raises the tier count on the user's character of the given
 * class. This matches the tier the adapter offered, which was NewTierMaxNr + 1.
 */
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class CharacterTierTransaction : TransactionBase
    {
        readonly int _classId;

        public override void Complete(TransactionResponse responseIfSuccess)
        {
            if (responseIfSuccess != null && !responseIfSuccess.UserDataSent)
                Client.User.TryGetCharacterByClass(_classId).PublicInfo.NewTierMaxNr++;


            base.Complete(responseIfSuccess);
        }

        public CharacterTierTransaction(QuaneRelClient client, int classId)
            : base(client)
        {
            _classId = classId;
        }
    }
}
