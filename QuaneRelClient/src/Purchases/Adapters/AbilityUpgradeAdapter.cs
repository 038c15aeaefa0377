/*
 * Offers one user ability's next upgrade as a product. Buying pairs a BuyAbilityUpgradeRequest
 * with an AbilityUpgradeTransaction, which applies the result locally.
 */
using System;
using QuaneRel.Client.Purchases.Products;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases.Adapters
{
    public sealed class AbilityUpgradeAdapter : ProductAdapter<IProduct>
    {
        private readonly UserAbility _userAbility;

        /// <summary>
        /// Uses the parameterless base constructor, so the inherited Product is never set and all
        /// data comes from the held ability.
        /// </summary>
        public AbilityUpgradeAdapter(UserAbility userAbility)
        {
            if (userAbility == null)
                throw new ArgumentNullException(nameof(userAbility));

            _userAbility = userAbility;
        }

        public override string Id => _userAbility.AbilityId.ToString();

        /// <summary>
        /// Shows the level being bought: at UpgradeLevel 4 the title is "Ability level #5".
        /// </summary>
        public override string Title => "Ability level #" + (_userAbility.UpgradeLevel + 1);

        internal override ITransaction HandlePurchase(QuaneRelClient client)
        {
            var t = new AbilityUpgradeTransaction(client, _userAbility);

            RequestPurchase(client, new BuyAbilityUpgradeRequest(_userAbility.AbilityId.Value), t);

            return t;
        }
    }
}
