/*
 * Builds the daily bonus display from the server's static daily-bonus list. When the master
 * service reports a bonus day, OnBonusReseived first labels each bonus with a title relative to
 * that day (InitBonusDict). It then creates one Cluster per shown bonus through the Ninject kernel
 * (ConfigureClusters), so the map is always built before the clusters. GenerateClusters runs the
 * same path for a day the caller picks. Subscribers hear about a reported day through
 * OnBonusReceived only after the clusters are rebuilt. Collect sends a collect request to the
 * server and raises OnBonusCollected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;
using UnityClient.Marketing.DailyBonuses.BonusCluster;
using UnityClient.Store;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities.Static;
namespace UnityClient.Marketing.DailyBonuses
{
    public class DailyBonusModule : IDailyBonusModule, IDisposable
    {
        private readonly List<Cluster> _clusters = new List<Cluster>();
        public const int MaxMembers = 5;

        public event Action<int> OnBonusReceived;

        private readonly List<DailyBonus> _bonuses;
        private readonly IKernel _kernel;
        private readonly QuaneRel.Client.QuaneRelClient _client;


        [Ninject.Inject]
        public DailyBonusModule(INetworkManager networkManager,IKernel kernel)
        {
            _kernel = kernel;
            _client = networkManager.Client;
            _bonuses = _client.StaticData.DailyBonuses.ToList();
            // The first entry of the static list is dropped, so _bonuses and Bonuses hold only the
            // rest; an empty static list makes this throw.
            _bonuses.RemoveAt(0);
            // This handler is removed again in Dispose.
            _client.MasterService.OnDailyBonusNotify += client_OnDailyBonusNotify;

            SimpleLogger.Logger.Log("Daily bonus created");
        }

        public List<DailyBonus> Bonuses { get { return _bonuses; } }

        private void client_OnDailyBonusNotify(MasterService.DailyBonusRewardsNotification dailyBonus)
        {
            // The clusters are rebuilt before OnBonusReceived is raised, so handlers that read
            // Clusters see the new day.
            OnBonusReseived(dailyBonus.Day);
            if (OnBonusReceived != null)
                OnBonusReceived(dailyBonus.Day);
            SimpleLogger.Logger.Log("Daily bonus notified");
        }

        private void ConfigureClusters(Dictionary<DailyBonus, string> dict, int bonusDayNumber)
        {
            SimpleLogger.Logger.Log("Clusters create");

            // Exactly MaxMembers clusters are built; fewer than 5 bonuses, or a day missing from
            // dict, throws here. _clusters is cleared first, so each call holds only the new 5.
            _clusters.Clear();
            for (int i = 0; i < MaxMembers; i++)
            {
                // passed is true for the first bonusDayNumber entries of _bonuses: for day 3,
                // indices 0 to 2 are passed and indices 3 and 4 are not.
                var cluster = _kernel.Get<Cluster>(new Ninject.Parameters.ConstructorArgument("dayTitle",dict[_bonuses[i]]), new Ninject.Parameters.ConstructorArgument("dailyBonus",_bonuses[i]), new Ninject.Parameters.ConstructorArgument("passed",i < bonusDayNumber));
                cluster.Configure();
                _clusters.Add(cluster);
            }
        }

        /// <summary>
        /// Maps each bonus to a title relative to bonusDayNumber, covering days 1 to
        /// _bonuses.Count, so every day in that range must have a bonus or First throws. For day 3
        /// with five bonuses, daysBefore is 2 and daysAfter is 2. Day 1 gets the weekday of two
        /// days ago, day 2 gets Yesterday, day 3 gets Today, day 4 gets Tomorrow, and day 5 gets
        /// the weekday two days ahead. Adding the same DailyBonus twice makes dict.Add throw.
        /// </summary>
        public Dictionary<DailyBonus, string> InitBonusDict(int bonusDayNumber)
        {
            Dictionary<DailyBonus, string> dict = new Dictionary<DailyBonus, string>();

            int daysBefore = bonusDayNumber - 1;
            int daysAfter = _bonuses.Count - bonusDayNumber;

            for (int i = daysBefore; i >= 1; i--)
            {
                var current = Bonuses.First(b => b.Day == (bonusDayNumber - i));

                if (i == 1)
                    dict.Add(current, "Yesterday");
                else
                {
                    // Weekday names come from the local DateTime.Today shifted back by i days.
                    var currentTime = DateTime.Today.Add(-TimeSpan.FromDays(i));
                    dict.Add(current, currentTime.DayOfWeek.ToString());
                }
            }

            dict.Add(_bonuses.First(b => b.Day == bonusDayNumber), "Today");

            for (int i = 1; i <= daysAfter; i++)
            {
                var current = Bonuses.First(b => b.Day == (bonusDayNumber + i));

                if (i == 1)
                    dict.Add(current, "Tomorrow");
                else
                {
                    var currentTime = DateTime.Today.Add(TimeSpan.FromDays(i));
                    dict.Add(current, currentTime.DayOfWeek.ToString());
                }
            }
           
            return dict;
        }


        public event Action OnBonusCollected;

        public void Collect()
        {
            // OnBonusCollected is raised as soon as this call returns; it does not wait for any
            // server notification.
            _client.MasterService.CollectDailyBonus();
            if (OnBonusCollected != null)
                OnBonusCollected();
        }

        private void OnBonusReseived(int bonusDayNumber)
        {
            ConfigureClusters(InitBonusDict(bonusDayNumber), bonusDayNumber);
        }

        /// <summary>
        /// Takes the notify path without raising OnBonusReceived, so only Clusters changes.
        /// </summary>
        public void GenerateClusters(int testDay)
        {
            OnBonusReseived(testDay);
        }

        public List<Cluster> Clusters
        {
            get
            {
                return _clusters;
            }
        }

        public void Dispose()
        {
            _client.MasterService.OnDailyBonusNotify -= client_OnDailyBonusNotify;
        }
    }
}
