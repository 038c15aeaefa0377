using System;
using System.Linq;
using EZData;
using QuaneRel.Db.Model.Entities;
using UnityEngine;

namespace QuaneRel.Profiles.Users
{
    /// <summary>
    /// User statistics container.
    /// </summary>
    public class UserStats : EZData.Context
    {
        private readonly Collection<ProfileStatItem> _privateStats = new Collection<ProfileStatItem>();
        public Collection<ProfileStatItem> Stats { get { return _privateStats; } }

        private CharacterPublicInfoHolder[] _characters;

        /// <summary>
        /// Configure stat with generated info about user credentials.
        /// </summary>
        /// <param name="user">User DB instance.</param>
        /// <param name="logMode">Log user stats mode. If true then will be displayed additional info.</param>
        public void Configure(User.PublishedInfo user, bool logMode = false)
        {
            // Clearing first lets Configure be called again for another user without stacking the
            // previous rows.
            Stats.Clear();
            // Sum reads this field, so it must be set before any Sum call below; a null array
            // makes every sum 0.
            _characters = user.Characters;

            // total battles
            var totalBattles = Sum("TotalBattles");
            var statTotalBattles = new ProfileStatItem("Total_Battles", totalBattles.ToString());
            // Shot accuracy
            var shotsTotal = Sum("Shots");
            // Guarded against zero shots so the accuracy shows 0% rather than dividing by zero; 45
            // hits out of 60 shots gives 75.
            var rndShotAccurace = Mathf.RoundToInt(100f * (shotsTotal != 0
                                                       ? (float) Sum("ShotsSuccessed") / shotsTotal
                                                       : 0f));
            var statShotAccuracy = new ProfileStatItem("Shot_Accuracy",
                                                       rndShotAccurace.ToString(), valuePostfix: "%");
            // deaths
            var totalDeaths = Sum("Deaths");
            var statDeaths = new ProfileStatItem("Deaths", totalDeaths.ToString());
            // kills, one shot kills included
            var totalKills = Sum("Kills") + Sum("OneShots");
            var statKills = new ProfileStatItem("Kills", totalKills.ToString());

            var statOneShotKills = new ProfileStatItem("One_Shot_Kills", Sum("OneShots").ToString());

            // distance traveled
            var statRunDistance = new ProfileStatItem("Distance_Run",
                                                      FloatFormat(Sum("RunDistance") / 1000f),
                                                      " km");
            // assists
            var statAssists = new ProfileStatItem("Assisted_Kills",
                                                  Sum("Assists").ToString());
            //highest damage dealt
            var statMaxDamage = new ProfileStatItem("Highest_Damage_Dealt",
                                                    user.HighestDamageDealt.ToString());

            // With no deaths the ratio shows 1 instead of dividing by zero; 7 kills over 3 deaths
            // formats as 2.33.
            var statKillDeathRatio = new ProfileStatItem("Kill_Death_Ratio",
                                                         string.Format("{0:0.##}", totalDeaths != 0 ? (float) totalKills/totalDeaths : 1f));

            // average kills per game
            var statKillsPerGame = new ProfileStatItem("Average_Kills_Per_Battle",
                                                       FloatFormat(totalBattles != 0 ? (float) totalKills/totalBattles : 0f));
            // total playtime
            var totalMillis = (float) Sum("TotalLifeTime");
            // Lifetime is summed in milliseconds; 5,400,000 ms gives 1.5 hours.
            var totalHours = totalMillis/(1000*60*60);

            // One hour or more shows hours with one decimal, less shows whole minutes, zero shows
            // "0 hrs"; 0.25 hours reads "15 min".
            var totalPlaytime = new ProfileStatItem("Total_Playtime",
                                                    totalHours <= 0 ? "0" : totalHours >= 1 ? totalHours.ToString("0.0") : Math.Round(totalHours * 60).ToString(),
                                                    valuePostfix: totalHours >= 1 || totalHours <= 0 ? " hrs" : " min");
            var gemsEarned = new ProfileStatItem("Gems_Earned", user.TotalEarnedGold.ToString());
            var coinsEarned = new ProfileStatItem("Coins_Earned", user.TotalEarnedCoins.ToString());

            var heroClassId = 1;
            // The character with the largest lifetime wins, and on a tie the first one in the
            // array is taken; class 1 is the fallback when neither source is set.
            if (user.Characters != null && user.Characters.Length > 0)
            {
                // Max throws on an empty array, so an empty Characters list falls through to the
                // branches below.
                var maxTotalLifeTime = user.Characters.Max(x => x.TotalLifeTime);

                heroClassId = user.Characters.First(x => x.TotalLifeTime == maxTotalLifeTime).ClassId;
            }
            else if(user.MostUsedCharacterClassId!=null)
            {
                heroClassId = user.MostUsedCharacterClassId.Value;
            }
            var mostUsedHero = global::Language.Get("HERO_ID_" + heroClassId + "_FULLNAME", "localization").ToUpper();

            // Only the last space-separated word of the localized full name is shown.
            var statMostHero = new ProfileStatItem("Most_Used_Character", mostUsedHero.Split(null).Last());

            // Add order is the order the rows are displayed in.
            Stats.Add(statTotalBattles);
            Stats.Add(statShotAccuracy);
            Stats.Add(statDeaths);
            Stats.Add(statKills);
            Stats.Add(statRunDistance);
            Stats.Add(statOneShotKills);
            Stats.Add(statAssists);
            Stats.Add(statMaxDamage);
            Stats.Add(statKillDeathRatio);
            Stats.Add(statKillsPerGame);
            Stats.Add(totalPlaytime);
            Stats.Add(gemsEarned);
            Stats.Add(coinsEarned);
            Stats.Add(statMostHero);

            // in log mode append some technical info
            if (logMode)
            {
                // These rows appear only in log mode and split out the raw counts behind accuracy
                // and kills.
                var statShotsTotal = new ProfileStatItem("ShotsTotal", shotsTotal.ToString());
                var statShotsSuccess = new ProfileStatItem("ShotsSuccessed", Sum("ShotsSuccessed").ToString());
                var statKillsManyShots = new ProfileStatItem("Kills_Many_Shots", Sum("Kills").ToString());
                Stats.Add(statShotsTotal);
                Stats.Add(statShotsSuccess);
                Stats.Add(statKillsManyShots);
            }
        }

        /// <summary>
        /// Make summary of values with given name over all characters.
        /// </summary>
        /// <param name="propertyName">Property name for request.</param>
        /// <returns>Summary value.</returns>
        private int Sum(string propertyName)
        {
            if (_characters == null)
                return 0;

            var result = 0;
            for (var i = 0; i < _characters.Length; i++)
            {
                result += (int) _characters[i].GetType().GetProperty(propertyName, typeof(int)).GetValue(_characters[i], null);
            }

            return result;
        }

        /// <summary>
        /// Format given data to string. Values above 100 are shown as whole numbers, others with one decimal.
        /// </summary>
        /// <param name="val">Float value to format.</param>
        /// <returns>Formatted string.</returns>
        public static string FloatFormat(float val)
        {
            // Exact zero is shown as "0" rather than "0.0"; 250.7 shows as "250", 3.25 as "3.2" or
            // "3.3" depending on rounding.
            if (val == 0f)
                return "0";

            return val > 100 ? ((int) val).ToString() : val.ToString("F1");
        }
    }

    /// <summary>
    /// Represents simple singe user statistic item.
    /// </summary>
    public class ProfileStatItem : EZData.Context
    {
        /// <summary>
        /// Create user statistic item.
        /// </summary>
        /// <param name="key">Localization key.</param>
        /// <param name="value">Str value to display.</param>
        /// <param name="valuePostfix">Additional postfix to string value to display.</param>
        /// <param name="valuePrefix">Additional prefix to string value to display.</param>
        public ProfileStatItem(string key, string value, string valuePostfix = "", string valuePrefix = "")
        {
            // The key is upper-cased before lookup, so "Total_Battles" is looked up as
            // "TOTAL_BATTLES".
            Key = global::Language.Get(key.ToUpperInvariant(), "localization");
            // Prefix and postfix are glued on directly, so spacing must be part of them, as in "
            // km".
            Value = valuePrefix + value + valuePostfix;
        }

        private readonly Property<string> _privateKeyProperty = new Property<string>();
        /// <summary>
        /// Context <paramref name="Key"/> property wrapper.
        /// </summary>
        public Property<string> KeyProperty { get { return _privateKeyProperty; } }

        /// <summary>
        /// Statistic key value. Displays statistic key info,
        /// like 'HP','KILLS','SCORE' and all other.
        /// </summary>
        public string Key
        {
            get { return KeyProperty.GetValue(); }
            set { KeyProperty.SetValue(value); }
        }

        private readonly Property<string> _privateValueProperty = new Property<string>();
        /// <summary>
        /// Context <paramref name="Value"/> property wrapper.
        /// </summary>
        public Property<string> ValueProperty { get { return _privateValueProperty; } }

        /// <summary>
        /// Statisitc value. Contains string value that will be displayed in the view.
        /// </summary>
        public string Value
        {
            get { return ValueProperty.GetValue(); }
            set { ValueProperty.SetValue(value); }
        }
    }
}
