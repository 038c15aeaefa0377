/*
 * Bindable summary of one guild for the profile UI: in-guild flag, name, signature, status text,
 * member count text, score, league and badge. Each value is stored in a Property or
 * VariableContext, and the plain C# properties read and write through those holders, so anything
 * bound to the holders follows every change. SetEmpty puts the context into a "no guild" state,
 * and SetInfo fills it from a published guild record.
 */
using EZData;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using static QuaneRel.UI.Menu.Leagues.LeagueProgress;
using QuaneRel.Utils;
using UnityClient;

namespace QuaneRel.Profiles
{
	public class StatBriefOrden : EZData.Context
	{
		/// <summary>
		/// The badge is held as a nested context, not as a Property, so a binding can reach into
		/// the badge's own fields. Badge only forwards to this holder's Value.
		/// </summary>
		public readonly VariableContext<CustomBadgeContext> BadgeEzVariableContext = new VariableContext<CustomBadgeContext>();
		public CustomBadgeContext Badge
		{
			get
			{
				return this.BadgeEzVariableContext.Value;
			}
			set
			{
				this.BadgeEzVariableContext.Value = value;
			}
		}

		private readonly Property<bool> _privateInGuildProperty = new Property<bool>();
		public Property<bool> InGuildProperty
		{
			get
			{
				return this._privateInGuildProperty;
			}
		}

		public bool InGuild
		{
			get
			{
				return this.InGuildProperty.GetValue();
			}
			set
			{
				this.InGuildProperty.SetValue(value, false);
			}
		}

		private readonly Property<string> _privateTitleProperty = new Property<string>();
		public Property<string> TitleProperty
		{
			get
			{
				return this._privateTitleProperty;
			}
		}

		public string Title
		{
			get
			{
				return this.TitleProperty.GetValue();
			}
			set
			{
				this.TitleProperty.SetValue(value, false);
			}
		}

		private readonly Property<string> _privateSignatureProperty = new Property<string>();
		public Property<string> SignatureProperty
		{
			get
			{
				return this._privateSignatureProperty;
			}
		}

		public string Signature
		{
			get
			{
				return this.SignatureProperty.GetValue();
			}
			set
			{
				this.SignatureProperty.SetValue(value, false);
			}
		}

		private readonly Property<string> _privateStatusProperty = new Property<string>();
		public Property<string> StatusProperty
		{
			get
			{
				return this._privateStatusProperty;
			}
		}

		public string Status
		{
			get
			{
				return this.StatusProperty.GetValue();
			}
			set
			{
				this.StatusProperty.SetValue(value, false);
			}
		}

		/// <summary>
		/// Kept as a string rather than an int because SetInfo stores formatted text such as "12 /
		/// 30", not a plain count.
		/// </summary>
		private readonly Property<string> _privateMembersCountProperty = new Property<string>();
		public Property<string> MembersCountProperty
		{
			get
			{
				return this._privateMembersCountProperty;
			}
		}

		public string MembersCount
		{
			get
			{
				return this.MembersCountProperty.GetValue();
			}
			set
			{
				this.MembersCountProperty.SetValue(value, false);
			}
		}

		private readonly Property<int> _privateScoreProperty = new Property<int>();
		public Property<int> ScoreProperty
		{
			get
			{
				return this._privateScoreProperty;
			}
		}

		public int Score
		{
			get
			{
				return this.ScoreProperty.GetValue();
			}
			set
			{
				this.ScoreProperty.SetValue(value, false);
			}
		}

		public readonly VariableContext<LeagueInfo> LeagueEzVariableContext = new VariableContext<LeagueInfo>();
		public LeagueInfo League
		{
			get
			{
				return this.LeagueEzVariableContext.Value;
			}
			set
			{
				this.LeagueEzVariableContext.Value = value;
			}
		}

		/// <summary>
		/// Resets every field: strings become empty, the score becomes 0, and the league and badge
		/// become null, with InGuild false. A view can then show the no-guild state without stale
		/// data from a guild shown earlier.
		/// </summary>
		public void SetEmpty()
		{
			this.InGuild = false;
			this.Title = string.Empty;
			this.Signature = string.Empty;
			this.Status = string.Empty;
			this.MembersCount = string.Empty;
			this.Score = 0;
			this.League = null;
			this.Badge = null;
		}

		/// <summary>
		/// guild is dereferenced right away, so it must not be null. Calling SetInfo again
		/// overwrites every field and builds a new LeagueInfo and badge context each time.
		/// </summary>
		public void SetInfo(Db.Model.Entities.Guild.PublishedInfo guild, int maxMembers, INetworkManager networkManager)
		{
			this.InGuild = true;
			this.Title = guild.Name;
			this.Signature = guild.Signature;
			// Shows the string form of guild.Status as it stands, with no localisation or mapping.
			this.Status = guild.Status.ToString();
			this.Score = guild.XpSum;
			// When the member list is null, "?" stands in for the count. For example, null members
			// with maxMembers 30 gives "? / 30", and 12 members with maxMembers 30 gives "12 /
			// 30".
			this.MembersCount = (guild.Members == null ? "?" : guild.Members.Length.ToString()) + " / " + maxMembers;
			this.League = new LeagueInfo(guild, networkManager, 0);
			this.Badge = BadgeUtils.Instance.GetCustomBadgeContext(guild, networkManager);
		}

	}
}
