/*
 * Looks up a user's VIP rank at a given server UTC time, either as a status result or as the rank
 * entity itself.
 */
using System;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance
{
    public interface IVipRankRetriever
    {
        //check validness
        GetVipRankStatusResult GetVipRankStatus(User user, DateTime serverUtc);

        VipRank GetVipRank(User user, DateTime serverUtc);
    }
}
