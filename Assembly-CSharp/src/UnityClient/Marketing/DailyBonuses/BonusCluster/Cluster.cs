/*
 * Holds one day's bonus data and, when configured, hands the day title, bonus and passed flag to
 * its injected InfoContent.
 */
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityClient.Marketing.DailyBonuses.BonusCluster.Contents;

namespace UnityClient.Marketing.DailyBonuses.BonusCluster 
{
    public class Cluster : IConfigurable 
    {
        private readonly string _dayTitle;
        private readonly DailyBonus _dailyBonus;
        private readonly bool _passed;

        public Cluster(string dayTitle, DailyBonus dailyBonus, bool passed)
        {
            _dayTitle = dayTitle;
            _dailyBonus = dailyBonus;
            _passed = passed;
        }

        [Inject]
        public InfoContent InfoContent { get; set; }

		/// <summary>
		/// InfoContent is assigned by injection after construction, so calling Configure before
		/// that throws a NullReferenceException.
		/// </summary>
		public void Configure()
		{
            InfoContent.Configure(_dayTitle, _dailyBonus, _passed);
		}
	}
}
