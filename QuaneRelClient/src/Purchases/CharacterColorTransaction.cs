/*
 * Applies a bought color preset to a character locally after success. It finds the user's own copy
 * by unique id and updates it, then updates the caller's instance too if that is a different
 * object. Both edits happen before base completion, so completion listeners see the new color.
 */
using System;
using Aqla.DtoHelpers;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class CharacterColorTransaction : TransactionBase
    {
        readonly Character _character;
        readonly CharacterColorPreset _preset;

        public override void Complete(TransactionResponse responseIfSuccess)
        {
            if (responseIfSuccess != null && !responseIfSuccess.UserDataSent)
            {
                var samrCharacter = Client.User.TryGetCharacterByUniqueId(_character.Id);

                ApplyToCharacter(samrCharacter);

                if (samrCharacter != _character)
                    ApplyToCharacter(_character);
            }

            base.Complete(responseIfSuccess);
        }

        private void ApplyToCharacter(Character c)
        {
            var pub = c.PublicInfo;

            pub.LastColorPresetId = _preset.Id;
            // A preset with DurationHours 24 ends one day after the current server time.
            pub.ColorEndAt = Client.ServerUtcNow + TimeSpan.FromHours(_preset.DurationHours);
            
            // Runs after the preset fields are set, so the stock is recomputed from the updated
            // character at the same server time.
            c.PublicInfo.CurrentStock = Client.Balance.Player.Class(c.PublicInfo.ClassId)
                .GetCharacterCurrentStock(Client.User.DbEntity, c, Client.ServerUtcNow, false).CloneAndMakeRef();
        }

        public CharacterColorTransaction(QuaneRelClient client, Character character, CharacterColorPreset preset)
            : base(client)
        {
            if (character == null)
                throw new ArgumentNullException(nameof(character));
            if (preset == null)
                throw new ArgumentNullException(nameof(preset));

            _preset = preset;
            _character = character;
        }
    }
}
