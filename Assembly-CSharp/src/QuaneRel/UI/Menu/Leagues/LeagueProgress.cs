/*
 * Works out which of five league tiers, and which stage inside it, a player or guild is in, for
 * binding to the UI. The server's total league count is split into five equal slices. The tier is
 * the ceiling of five times the league number over that total, and the stage is the position
 * inside the slice as a Roman numeral. LeagueProgress keeps one LeagueInfo for the current league
 * and one for the league numbered one lower, and replaces both on each UpdateLeagueInfo call.
 */
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Utils;
using UnityClient;
using UnityEngine;

namespace QuaneRel.UI.Menu.Leagues
{
    public class LeagueProgress : EZData.Context
    {
        /// <summary>
        /// Player tier names by tier number 1 to 5; the name, lower-cased, also selects the icon
        /// texture.
        /// </summary>
        public enum UserLeagueType
        {
            Platinum = 1,
            Gold,
            Silver,
            Iron,
            Bronze
        }

        /// <summary>
        /// Guild tier names, used the same way but with the guild flag set when the icon is loaded.
        /// </summary>
        public enum ClanLeagueType
        {
            Diamond = 1,
            Ruby,
            Emerald,
            Amethyst,
            Amber
        }

        /// <summary>
        /// Number of tiers. Stages run from 1 to the slice size, total divided by this, while
        /// IntToStage names only 1 to 5.
        /// </summary>
        public const int LeagueCount = 5;

        private User.PublishedInfo _user;
        private Guild.PublishedInfo _guild;

        /// <summary>
        /// Bindable holders behind CurrentLeague and NextLeague; the properties below read and
        /// write their Value.
        /// </summary>
        public readonly VariableContext<LeagueInfo> CurrentLeagueEzVariableContext = new VariableContext<LeagueInfo>(null);

        public readonly VariableContext<LeagueInfo> NextLeagueEzVariableContext = new VariableContext<LeagueInfo>(null);

        public LeagueInfo CurrentLeague
        {
            get { return CurrentLeagueEzVariableContext.Value; }

            set { CurrentLeagueEzVariableContext.Value = value; }
        }

        public LeagueInfo NextLeague
        {
            get { return NextLeagueEzVariableContext.Value; }

            set { NextLeagueEzVariableContext.Value = value; }
        }

        private readonly INetworkManager _networkManager;

        public LeagueProgress(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// NextLeague is built with neighborLeague -1, that is, for the league numbered one lower
        /// than the user's.
        /// </summary>
        public void UpdateLeagueInfo(User.PublishedInfo user)
        {
            _user = user;

            CurrentLeague = new LeagueInfo(user, _networkManager);
            NextLeague = new LeagueInfo(user, _networkManager, -1);
        }

        public void UpdateLeagueInfo(Guild.PublishedInfo guild)
        {
            _guild = guild;

            CurrentLeague = new LeagueInfo(guild, _networkManager);
            NextLeague = new LeagueInfo(guild, _networkManager, -1);
        }

        /// <summary>
        /// Bindable description of one league position; IsValid tells whether Type is a tier from 1
        /// to 5.
        /// </summary>
        public class LeagueInfo : EZData.Context
        {
			public LeagueInfo()
            {
            }

	        public LeagueInfo(User.PublishedInfo user, INetworkManager networkManager, int neighborLeague = 0)
		    {
			    // Example with 25 leagues and user league 7: slice 25/5 = 5, tier ceil(5*7/25) =
			    // ceil(1.4) = 2, stage 7 - 1*5 = 2, so Gold II. With neighborLeague -1 the same
			    // steps run on league 6: tier ceil(30/25) = 2, stage 6 - 5 = 1, Gold I.
			    int leagueSlice = networkManager.Client.StaticData.Leagues/LeagueCount;

			    int leagueAngleNum = (int) Mathf.Ceil(LeagueCount*(user.League + neighborLeague)/(float) networkManager.Client.StaticData.Leagues);
				
                // A league of 0 or below, or above the total, gives a tier outside 1..5 and
                // IsValid false. The enum casts below then have no named member, so Metal is the
                // number as text, such as "0".
                IsValid = leagueAngleNum > 0 && leagueAngleNum <= LeagueCount;

			    Type = leagueAngleNum;
                IsClanLeague = false;
                // Adding neighborLeague here makes the stage relative to the shifted league,
                // matching the tier computed from it.
                Stage = IntToStage(user.League - (leagueAngleNum - 1)*leagueSlice + neighborLeague);
                Metal = ((UserLeagueType) Type).ToString();
                Icon = TextureLoader.LoadLeagueTextureByName<Texture2D>(Metal.ToLower(), false);

                // The coin reward is looked up for the user's own league, whatever neighborLeague
                // is.
                BonusRewardForBattle = networkManager.Client.Balance.Match.GetMatchPlayerLeagueReward(user.League).Coins;
		    }

            /// <summary>
            /// The same arithmetic on the guild league total; guild leagues carry no battle reward
            /// here.
            /// </summary>
            public LeagueInfo(Guild.PublishedInfo guild, INetworkManager networkManager, int neighborLeague = 0)
            {
                int leagueSlice = networkManager.Client.StaticData.GuildLeagues / LeagueCount;

                int leagueAngleNum = (int)Mathf.Ceil(LeagueCount * (guild.League + neighborLeague) / (float)networkManager.Client.StaticData.GuildLeagues);

                IsValid = leagueAngleNum > 0 && leagueAngleNum <= LeagueCount;
                
                Type = leagueAngleNum;
                IsClanLeague = true;

                Stage = IntToStage(guild.League - (leagueAngleNum - 1) * leagueSlice + neighborLeague);
                Metal = ((ClanLeagueType)Type).ToString();
                Icon = TextureLoader.LoadLeagueTextureByName<Texture2D>(Metal.ToLower(), true);

                BonusRewardForBattle = 0;
            }

            /// <summary>
            /// Builds the info for a bare league number, picking the player or guild total by the
            /// clan flag; no neighbor shift is applied.
            /// </summary>
            public LeagueInfo(int league, bool clan, INetworkManager networkManager)
            {
                int leagueSlice = !clan ? networkManager.Client.StaticData.Leagues / LeagueCount : networkManager.Client.StaticData.GuildLeagues / LeagueCount;
                int leagues = !clan ? networkManager.Client.StaticData.Leagues : networkManager.Client.StaticData.GuildLeagues;

                // Example: 25 guild leagues and league 25 give tier ceil(125/25) = 5 and stage 25
                // - 4*5 = 5, which is Amber V for a guild.
                Type = (int)Mathf.Ceil(LeagueCount * league / (float)leagues);
                IsValid = Type > 0 && Type <= LeagueCount;

                IsClanLeague = clan;

                Stage = IntToStage(league - (Type - 1) * leagueSlice);
                Metal = clan ? ((ClanLeagueType)Type).ToString() : ((UserLeagueType)Type).ToString();
                Icon = TextureLoader.LoadLeagueTextureByName<Texture2D>(Metal.ToLower(), clan);

                BonusRewardForBattle = !clan ? networkManager.Client.Balance.Match.GetMatchPlayerLeagueReward(league).Coins : 0;
            }

            public bool IsClanLeague { get; protected set; }

            private readonly Property<int> _privateTypeProperty = new Property<int>();

	        public Property<int> TypeProperty
	        {
		        get { return _privateTypeProperty; }
	        }

	        public int Type
	        {
		        get { return TypeProperty.GetValue(); }
		        set { TypeProperty.SetValue(value, false); }
	        }



	        private readonly Property<string> _privateStageProperty = new Property<string>();

	        public Property<string> StageProperty
	        {
		        get { return _privateStageProperty; }
	        }

	        public string Stage
	        {
		        get { return StageProperty.GetValue(); }
		        set { StageProperty.SetValue(value, false); }
	        }



	        private readonly Property<Texture2D> _privateIconProperty = new Property<Texture2D>();

	        public Property<Texture2D> IconProperty
	        {
		        get { return _privateIconProperty; }
	        }

	        public Texture2D Icon
	        {
		        get { return IconProperty.GetValue(); }
		        set { IconProperty.SetValue(value, false); }
	        }



	        private readonly Property<string> _privateMetalProperty = new Property<string>();

	        public Property<string> MetalProperty
	        {
		        get { return _privateMetalProperty; }
	        }

	        public string Metal
	        {
		        get { return MetalProperty.GetValue(); }
		        set { MetalProperty.SetValue(value, false); }
	        }



	        private readonly Property<bool> _privateCurrentProperty = new Property<bool>();

	        public Property<bool> CurrentProperty
	        {
		        get { return _privateCurrentProperty; }
	        }

	        public bool Current
	        {
		        get { return CurrentProperty.GetValue(); }
		        set { CurrentProperty.SetValue(value, false); }
	        }



	        private readonly Property<bool> _privateIsValidProperty = new Property<bool>();

	        public Property<bool> IsValidProperty
	        {
		        get { return _privateIsValidProperty; }
	        }

	        public bool IsValid
	        {
		        get { return IsValidProperty.GetValue(); }
		        set { IsValidProperty.SetValue(value, false); }
	        }



            private readonly Property<int> _privateBonusRewardForBattleProperty = new Property<int>();
            public Property<int> BonusRewardForBattleProperty
            {
                get { return _privateBonusRewardForBattleProperty; }
            }

            public int BonusRewardForBattle
            {
                get { return BonusRewardForBattleProperty.GetValue(); }
                set { BonusRewardForBattleProperty.SetValue(value, false); }
            }



            /// <summary>
            /// Reads a stage numeral back: "I" to "V" give 1 to 5, and anything else, including "O"
            /// and null, gives 0.
            /// </summary>
            public static int StageToInt(string stage)
		    {
			    int result = 0;
			    switch (stage)
			    {
				    case "I":
					    result = 1;
					    break;

				    case "II":
					    result = 2;
					    break;

				    case "III":
					    result = 3;
					    break;

				    case "IV":
					    result = 4;
					    break;

				    case "V":
					    result = 5;
					    break;
			    }
			    return result;
		    }

		    /// <summary>
		    /// Any number outside 1 to 5 maps to "O", for example stage 6 when a slice holds six
		    /// leagues.
		    /// </summary>
		    public static string IntToStage(int _int)
		    {
			    var result = string.Empty;
			    switch (_int)
			    {
				    case 1:
					    result = "I";
					    break;

				    case 2:
					    result = "II";
					    break;

				    case 3:
					    result = "III";
					    break;

				    case 4:
					    result = "IV";
					    break;

				    case 5:
					    result = "V";
					    break;
				    default:
					    result = "O";
				        break;
			    }

			    return result;
		    }
        }
    }
}
