/*
 * Receives the data an armor upgrade screen needs. This covers the remaining delivery time and
 * price, the current stock with its change, range and modifier, and the coin and crystal upgrade
 * prices. It also covers the flags for upgrading, delivery and fitting, plus the class level an
 * upgrade requires.
 */
using System;
using QuaneRel.Common.GameBalance;

namespace UnityClient.Context
{
    public interface IArmorUpgraderContext
    {
        void SetDeliveryParameters(TimeSpan remainDeliveryTime, int deliveryPirce);
        void SetStocks(StockV currentStock, StockV deltaStock, StockV minStock, StockV maxStock, float deltaModifier);
        void SetUpgradePrice(int coins);
        void SetInstantUpgradePrice(int crystals);
        void SetStates(bool canUpgrade, bool canDelivery, bool canFit, int requireClassLevelForUpgrade, bool hasUpgrades);
    }
}
