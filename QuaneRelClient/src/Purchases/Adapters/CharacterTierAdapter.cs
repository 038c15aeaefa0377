/*
 * Offers the next tier of a character's class as a product. The tier number and title are fixed
 * when the adapter is built, and buying returns a transaction that raises the character's tier
 * count on success.
 */
using System.Globalization;
using QuaneRel.Client.Purchases;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Purchases.Adapters
{
    public sealed class CharacterTierAdapter : ProductAdapter<Character>
    {
        private readonly int _tierNr;
        private readonly int _classId;

        public CharacterTierAdapter(Character character)
            : base(character)
        {
            // With NewTierMaxNr 2 this gives tier 3, the title "Tier 3 for <class name>" and the
            // Id "3". A null class leaves the name part of the title empty.
            _tierNr = character.PublicInfo.NewTierMaxNr + 1;
            Title = $"Tier {_tierNr} for {character.PublicInfo.Class?.Name}";
            _classId = character.PublicInfo.ClassId;
        }

        public override string Id => _tierNr.ToString(CultureInfo.InvariantCulture);

        public override string Title { get; }

        internal override ITransaction HandlePurchase(QuaneRelClient client)
        {
            var t = new CharacterTierTransaction(client, _classId);
            
            RequestPurchase(client, new BuyCharacterTierRequest {ClassId = _classId}, t);

            return t;
        }
    }
}
