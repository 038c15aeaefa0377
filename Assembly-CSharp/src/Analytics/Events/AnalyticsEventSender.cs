/*
 * Base class for the event senders used by AnalyticsManager. Each is a subject: derived classes
 * push messages in with OnNext, and observers such as the manager's filters receive them. It also
 * gathers player data for message fields, reading the network client's user entity and resolving
 * TierManager and TalentService from the kernel on each access. Messages start from a template
 * looked up by event name, or from a default REGULAR message when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Shared;
using QuaneRel.Talents;
using QuaneRel.UI.Menu.Tiers;
using QuaneRel.Utils;
using Ninject;
using UniRx;
using UnityClient;
using UnityEngine;

namespace Analytics.Events
{
    public abstract class AnalyticsEventSender : ISubject<AnalyticsMessage>
    {
        protected const string PLAYER_TIER = "playerTier";
        protected const string HOURS_SINCE_CREATION = "hoursSinceCreation";

        private static readonly string[] TALENTS_RARITY =
        {
            "Common", "Rare", "Epic", "Legendary"
        };

        private readonly IEnumerable<AnalyticsMessage> _templates;
        private readonly Subject<AnalyticsMessage> _subject;
        private readonly IKernel _kernel;
        private readonly INetworkManager _networkManager;

        protected INetworkManager NetworkManager { get { return _networkManager; } }

        protected AnalyticsEventSender(IKernel kernel, IEnumerable<AnalyticsMessage> templates = null)
        {
            _kernel = kernel;
            _networkManager = _kernel.Get<INetworkManager>();
            _subject = new Subject<AnalyticsMessage>();
            // Without templates the list is empty, so every MessageTemplate call takes the
            // fallback path and logs a warning.
            _templates = templates ?? new AnalyticsMessage[0];
        }

        protected AnalyticsMessage MessageTemplate(string name)
        {
            var template = _templates.FirstOrDefault(m => m.EventName == name);
            // A miss returns default(AnalyticsMessage), which Equals detects field by field; the
            // template returned is a copy, so callers may change it freely.
            if (!default(AnalyticsMessage).Equals(template))
                return template;
            Debug.LogWarningFormat("Has no registered template for event {0}! Default will be created.", name);
            return new AnalyticsMessage(AnalyticsEventType.REGULAR, name);
        }

        protected string HeroValue
        {
            get
            {
                var hero = _networkManager.Client.User.DbEntity.SelectedCharacter;
                // M for melee, R otherwise, then the class name; a melee class X gives M_X.
                return string.Format("{0}_{1}", hero.PublicInfo.Class.Melee ? "M" : "R", hero.PublicInfo.Class.Name);
            }
        }

        protected int PlayerTier
        {
            get { return _kernel.Get<TierManager>().GetPlayerCurrentTier(); }
        }

        protected UserAbility GetTalent(ActorBuff buff)
        {
            return _kernel.Get<TalentService>().GetUserAbility(buff.SourceAbility.DbEntity);
        }

        protected string GetTalentDescription(UserAbility userAbility)
        {
            var entity = _kernel.Get<TalentService>().GetTalentEntity(userAbility);
            return GetTalentDescription(entity);
        }

        protected string GetTalentDescription(Ability ability)
        {
            // A negative index falls back to 0, so unrecognized rarities are reported as Common.
            var rarity = TALENTS_RARITY.IndexOf(r => r == ability.Rarity.Name);
            if (rarity < 0)
            {
                rarity = 0;
            }
            var active = ability.IsActive ? "A" : "P";
            var universal = ability.IsUniversal ? "Universal" : ability.Class.Name;
            // The rarity number counts from 1, followed by A for active or P for passive; an Epic
            // active talent Y usable by all classes gives 3A_Y_Universal.
            return string.Format("{0}{1}_{2}_{3}", rarity + 1, active, ability.Name, universal);
        }

        protected int GetTalenPrice(UserAbility userAbility)
        {
            var talent = _kernel.Get<TalentService>().GetTalentEntity(userAbility);
            // The price is the coin cost of the level after the user's current one.
            return talent.NextLevel(userAbility).CoinsCost;
        }

        protected int HoursSinceCreation
        {
            get
            {
                var registrationDate = _networkManager.Client.User.DbEntity.RegistrationDate;
                var currentDate = _networkManager.Client.ServerUtcNow;
                // The int cast truncates toward zero, so 90 minutes since registration gives 1.
                return (int)(currentDate - registrationDate).TotalHours;
            }
        }

        protected int MinustSinceCreation
        {
            get
            {
                var registrationDate = _networkManager.Client.User.DbEntity.RegistrationDate;
                var currentDate = _networkManager.Client.ServerUtcNow;
                // The same difference in whole minutes, so 90.5 minutes gives 90.
                return (int)(currentDate - registrationDate).TotalMinutes;
            }
        }

        protected int SuccessIapsMade
        {
            get { return _networkManager.Client.User.DbEntity.SuccessIapsMade; }
        }

        protected int TotalIapsMade
        {
            get { return _networkManager.Client.User.DbEntity.TotalIapsMade; }
        }

        public void OnCompleted()
        {
            _subject.OnCompleted();
        }

        public void OnError(Exception error)
        {
            _subject.OnError(error);
        }

        public void OnNext(AnalyticsMessage value)
        {
            // Delivers synchronously to current subscribers only; with none attached, the message
            // is lost.
            _subject.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<AnalyticsMessage> observer)
        {
            return _subject.Subscribe(observer);
        }
    }
}
