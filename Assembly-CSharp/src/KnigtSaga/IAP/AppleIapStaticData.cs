/*
 * Plain data holders for in-app purchase configuration: per-platform product id maps and a list of
 * product entries. Each entry has a texture, a server id and an amount, and ToString formats one
 * entry for logging.
 */
using System.Collections.Generic;

namespace KnigtSaga.IAP
{
    public class IapStaticData
    {
        public Dictionary<string, string> AndroidProductIdAdapter;
        public Dictionary<string, string> AppleProductIdAdapter;
        public List<IapProductStaticData> Products;
    }

    public class IapProductStaticData
    {
        public string ProductId;
        public string TextureName;
        public string ServerProductId;
        public int Amount;

        public override string ToString()
        {
            return string.Format(
                "[IapProductStaticData] ProductId: {0}, server product Id: {1}, amount: {2}, texture: {3}", ProductId,
                ServerProductId, Amount, TextureName);
        }
    }
}
