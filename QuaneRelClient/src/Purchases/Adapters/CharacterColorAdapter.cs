/*
 * Offers a color preset for one owned character as a product with an empty id and title. Buying
 * sends both the character id and the preset id and returns a CharacterColorTransaction, which
 * applies the preset locally on success.
 */
using System;
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Products;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases.Adapters
{
    public sealed class CharacterColorAdapter : ProductAdapter<IProduct>
    {
        private readonly Character _character;
        private readonly CharacterColorPreset _preset;

        /// <summary>
        /// Both arguments are required at construction because the request and the transaction read
        /// their ids later.
        /// </summary>
        public CharacterColorAdapter(Character character, CharacterColorPreset preset)
        {
            if (character == null)
                throw new ArgumentNullException(nameof(character));
            if (preset == null)
                throw new ArgumentNullException(nameof(preset));

            _character = character;
            _preset = preset;
        }

        public override string Id => string.Empty;

        public override string Title => string.Empty;

        internal override ITransaction HandlePurchase(QuaneRelClient client)
        {
            var t = new CharacterColorTransaction(client, _character, _preset);
            
            RequestPurchase(client, new BuyCharacterColorRequest {CharacterId = _character.Id, ColorPresetId = _preset.Id}, t);

            return t;
        }
    }
}
