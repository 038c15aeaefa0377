/*
 * Spends a rewarded video on a potion refill or an ability boost. Both requests first check
 * CanCountRewardedVideo and throw if it is false, then send an operation. Only when the server
 * answers Ok is the local user entity updated to match: the video is marked viewed at server time,
 * and either potions are set to the maximum or the ability's free-boost flag is set.
 */
using System;
using System.Linq;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client
{
    public class ExternalRewardService
    {
        private readonly QuaneRelClient _client;

        public QuaneRelClient Client { get { return _client; } }

        internal ExternalRewardService(QuaneRelClient client)
        {
            if (client == null) throw new ArgumentNullException("client");

            _client = client;
        }

        /// <summary>
        /// False when the client is not connected to the master server, or when there is no user,
        /// because the null-conditional falls back to false; otherwise the user entity decides
        /// using server time.
        /// </summary>
        public bool CanCountRewardedVideo
        {
            get
            {
                return _client.Server == QuaneRelClient.ServerConnection.MasterServer &&
                       (_client.User?.DbEntity.CheckCanCountRewardedVideo(_client.ServerUtcNow) ?? false);
            }
        }

        public IOperationResult<bool> RefillForVideo()
        {
            if (!CanCountRewardedVideo)
                throw new InvalidOperationException("Not available now");

            // The chained result is true only for ErrorCode.Ok; any other return code leaves local
            // state untouched and yields false.
            return _client.RequestAsync(OperationCode.VideoRewardRefill, null, false)
                .Chain(r =>
                {
                    var res = r.ReturnCode == ErrorCode.Ok;
                    if (res)
                    {
                        _client.User.DbEntity.SetRewardedVideoViewed(_client.ServerUtcNow);
                        _client.User.DbEntity.SetPotions(
                            _client.User.DbEntity.GetMaxPotions(_client.ServerUtcNow), _client.ServerUtcNow);
                    }

                    return res;
                });
        }

        public IOperationResult<bool> BoostAbilityForVideo(UserAbility ability)
        {
            if (ability == null) throw new ArgumentNullException("ability");

            if (!CanCountRewardedVideo)
                throw new InvalidOperationException("Not available now");

            return _client
                .RequestAsync(OperationCode.VideoRewardAbilityBoost, new VideoRewardAbilityBoostRequest(ability.AbilityId.Value), false)
                .Chain(r =>
                {
                    var res = r.ReturnCode == ErrorCode.Ok;
                    if (res)
                    {
                        _client.User.DbEntity.SetRewardedVideoViewed(_client.ServerUtcNow);
                        // First throws if the user's ability list holds no entry with this ability
                        // id.
                        _client.User.DbEntity.Abilities.First(
                            ab => ab.AbilityId == ability.AbilityId).HasRewardedVideoFreeBoost = true;
                    }

                    return res;
                });
        }
    }
}
