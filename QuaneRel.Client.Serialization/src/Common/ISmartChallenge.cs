/*
 * Smart-challenge counterpart of IChallenge, using smart-challenge settings and entity types. Its
 * update event is named CounterUpdated rather than OnCounterUpdated, and it is disposable like
 * IChallenge.
 */
using System;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;
using QuaneRel.Db.Model.SmartChallengeSettings;
using QuaneRel.Shared;

namespace QuaneRel.Common
{
    public interface ISmartChallenge : IDisposable
    {
        SmartChallengeFullSettings SharedSettings { get; }
        UserSmartChallenge DbEntity { get; }
        UserService User { get; }
        void Initialize();
        event TypedEventHandler<ISmartChallenge> CounterUpdated;
        bool IsFinishedSuccessfully { get; }
    }
}
