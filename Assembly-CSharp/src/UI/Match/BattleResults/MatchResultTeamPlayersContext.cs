using System;
using EZData;
using UnityClient;
using Debug = UnityEngine.Debug;
using Analytics;
using Analytics.Events;


namespace UI.Match.BattleResults
{
	/// <summary>
	/// Bound view model for one player row on the results screen, with actions to vote for the
	/// player or invite them as a friend.
	/// </summary>
	public class MatchResultTeamPlayersContext : Context
	{
		readonly INetworkManager _networkManager;
		readonly AnalyticsManager _analyticsManager;
		
		
		/// <summary>
		/// Set by MatchResultsContext.SetPlayerStat; Vote and AddFriend send this id to the server.
		/// </summary>
		public int UserId {get; set; }
		public readonly VariableContext<CommonPlayerStatContext> CommonPlayerStatEzVariableContext = new VariableContext<CommonPlayerStatContext>();

		public CommonPlayerStatContext CommonPlayerStat
		{
			get { return CommonPlayerStatEzVariableContext.Value; }
			set { CommonPlayerStatEzVariableContext.Value = value; }
		}
		
		public readonly VariableContext<ResultPlayerStatContext> ResultPlayerStatEzVariableContext = new VariableContext<ResultPlayerStatContext>();

		public ResultPlayerStatContext ResultPlayerStat
		{
			get { return ResultPlayerStatEzVariableContext.Value; }
			set { ResultPlayerStatEzVariableContext.Value = value; }
		}

		private readonly Property<Boolean> _privateIsLocalPlayerProperty = new Property<Boolean>();
		private readonly Property<Boolean> _privateIsFriendWithLocalPlayerProperty = new Property<Boolean>();
		private readonly Property<Boolean> _privateAdultProperty = new Property<Boolean>();
		private readonly Property<UnityEngine.Animator> _privateAnimatorProperty = new Property<UnityEngine.Animator>();
		private readonly Property<bool> _prevateIsRequestSentProperty = new Property<bool>(false);

		public MatchResultTeamPlayersContext(INetworkManager networkManager, AnalyticsManager analyticsManager)
		{
			_networkManager = networkManager;
			_analyticsManager = analyticsManager;
		}

		/// <summary>
		/// Resets the invite state when the row is replayed, so a slot reused for a new match
		/// starts with its invite button available again.
		/// </summary>
		private void SetInvitationStatus()
		{
			IsRequestSent = false;
			// Friend invites are shown only to users not marked as under age.
			Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;
		}

		public void Vote()
		{
			// Each call submits a vote of value 1 for this row's user; repeated calls are not
			// blocked here.
			_networkManager.Client.MasterService.VotingService.SubmitVote(UserId, 1);
		}

		public void AddFriend()
		{
			// Marked as sent before the server replies, and left that way even if the invite
			// fails; failures are only logged.
			IsRequestSent = true;
			
			_analyticsManager.SocialEvent.FriendAdd(FriendsAddSource.MatchResults);
			
			
			_networkManager.Client.MasterService.FriendService.SendInvite(UserId).OnReceived +=(result =>
			{
				if (result.HasResult && result.Result)
				{
					SimpleLogger.Logger.Log<MatchResultTeamPlayersContext>("Send friend invite to user " + UserId + " successfull", false);
				}
				else
				{
					SimpleLogger.Logger.Log<MatchResultTeamPlayersContext>(SimpleLogger.Logger.Level.Error, "Send friend invite to user " + UserId + " failed", false);
				}
			});
		}

		/// This Property holds the IsLocalPlayer property value; when its value changes, the PropertyBoundContext's IsLocalPlayer property will be changed.
		public Property<Boolean> IsLocalPlayerProperty
		{
			get { return _privateIsLocalPlayerProperty; }
		}
		///<summary>Gets or sets the value of the IsLocalPlayerProperty Property.</summary>
		public Boolean IsLocalPlayer
		{
			get { return IsLocalPlayerProperty.GetValue(); }
			set { IsLocalPlayerProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the IsFriendWithLocalPlayer property value; when its value changes, the PropertyBoundContext's IsFriendWithLocalPlayer property will be changed.
		public Property<Boolean> IsFriendWithLocalPlayerProperty
		{
			get { return _privateIsFriendWithLocalPlayerProperty; }
		}
		///<summary>Gets or sets the value of the IsFriendWithLocalPlayerProperty Property.</summary>
		public Boolean IsFriendWithLocalPlayer
		{
			get { return IsFriendWithLocalPlayerProperty.GetValue(); }
			set { IsFriendWithLocalPlayerProperty.SetValue(value, raiseLocalValueChanged: false); }
		}

		/// This Property holds the Adult property value; when its value changes, the PropertyBoundContext's Adult property will be changed.
		public Property<Boolean> AdultProperty
		{
			get { return _privateAdultProperty; }
		}
		///<summary>Gets or sets the value of the AdultProperty Property.</summary>
		public Boolean Adult
		{
			get { return AdultProperty.GetValue(); }
			set { AdultProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// <summary>
		/// Resets the invite state before starting the row's "Play" animation, so the shown state
		/// is correct when the row appears.
		/// </summary>
		public void Play()
		{
			SetInvitationStatus();
			Animator.SetTrigger("Play");
		}

		/// This Property holds the Animator property value; when its value changes, the PropertyBoundContext's Animator property will be changed.
		public Property<UnityEngine.Animator> AnimatorProperty
		{
			get { return _privateAnimatorProperty; }
		}
		///<summary>Gets or sets the value of the AnimatorProperty Property.</summary>
		public UnityEngine.Animator Animator
		{
			get { return AnimatorProperty.GetValue(); }
			set { AnimatorProperty.SetValue(value, raiseLocalValueChanged: false); }
		}
		
		public Property<Boolean> IsRequestSentProperty
		{
			get { return _prevateIsRequestSentProperty; }
		}
		///<summary>Gets or sets the value of the IsRequestSentProperty Property.</summary>
		public Boolean IsRequestSent
		{
			get { return IsRequestSentProperty.GetValue(); }
			set { IsRequestSentProperty.SetValue(value, raiseLocalValueChanged: false); }
		}
	}
}
