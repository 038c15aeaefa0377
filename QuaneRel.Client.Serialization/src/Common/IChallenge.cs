/*
 * Describes a user's challenge: its shared settings, its database entity and its user service. It
 * also has an Initialize call, a counter-update event, and Dispose for cleanup.
 */
using System;
using QuaneRel.Db.Model.ChallengeSettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;
using QuaneRel.Shared;

namespace QuaneRel.Common
{
    public interface IChallenge : IDisposable
    {
        ChallengeFullSettings SharedSettings { get; }
        UserChallenge DbEntity { get; }
        UserService User { get; }
        void Initialize();
        event TypedEventHandler<IChallenge> OnCounterUpdated;
        bool IsFinishedSuccessfully { get; }
    }
}
