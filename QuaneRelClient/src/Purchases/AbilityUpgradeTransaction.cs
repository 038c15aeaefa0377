/*
 * Takes the card cost off a user ability and raises its level once the server confirms an upgrade
 * purchase. It then leaves currency changes and listener notification to the base class.
 */
using System;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class AbilityUpgradeTransaction : TransactionBase
    {
        readonly UserAbility _ability;

        public override void Complete(TransactionResponse responseIfSuccess)
        {
            if (responseIfSuccess != null && !responseIfSuccess.UserDataSent)
            {
                // Looks up the user's own ability record by id, so the edit reaches it even when
                // the caller holds a different instance.
                var samrAbility = Client.User.TryGetAbilityByInfo(_ability.AbilityId.Value);

                ApplyToAbility(samrAbility);

                if (samrAbility != _ability)
                    ApplyToAbility(_ability);
            }

            base.Complete(responseIfSuccess);
        }

        private void ApplyToAbility(UserAbility c)
        {
            // Reads the cost from the next level's entry before the level goes up. At level 2 this
            // subtracts Levels[3].CardsCost and then sets the level to 3.
            c.Cards -= Client.StaticData.Abilities[c.AbilityId.Value].DbEntity.Rarity.Levels[c.UpgradeLevel + 1].CardsCost;
            c.UpgradeLevel++;
        }


        public AbilityUpgradeTransaction(QuaneRelClient client, UserAbility ability)
            : base(client)
        {
            if (ability == null)
                throw new ArgumentNullException(nameof(ability));

            _ability = ability;
        }
    }
}
