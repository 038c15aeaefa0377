/*
 * Drives the client side of guild membership: officer actions on other players (invite, approve,
 * cancel invite, reject, remove, promote) and the local player's own join, cancel-request and
 * leave flows. Most actions open the shared DialogPopup first and send the GuildService request
 * only from the confirm handler, which reads the target from _transactUser or a stored callback
 * field. Each server response is reported through the logger, another popup, the caller's
 * JoinLeaveDelegate and OrdenEventManager subjects. Configure must run after construction to hook
 * GuildService events and clear stale invites and requests that exceed the member limit; Dispose
 * removes those hooks.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using QuaneRel.Operations.Master;
using static QuaneRel.Db.Model.Entities.User;
using Ninject;

/// <summary>
/// One instance is published through Singleton; the DialogPopup, HeaderContext and CollectedPopup
/// properties are filled by injection, and the methods that use them must not run before that.
/// </summary>
public class OrdenMemberManager : IDisposable
{
	/// <summary>
	/// Result codes passed to callers: 0 means failure or nothing done; Join passes 1 for joined
	/// and 2 for request pending; CancelJoin passes 1 when cancelled; Leave passes 1 when the admin
	/// left and 2 when a plain member left.
	/// </summary>
	public delegate void JoinLeaveDelegate (int result);

    [Inject] public   DialogPopup  DialogPopup  { get; set; }
    [Inject] public   HeaderContext HeaderContext { get; set; }
    [Inject] public   CollectedPopup CollectedPopup { get; set; }
    

    /// <summary>
    /// Target of the pending officer confirmation, set by Approve, CancelInvite, Reject and Remove
    /// just before the popup opens. The confirm handlers and their response lambdas read it when
    /// they run, so the value seen is the latest one set at that moment.
    /// </summary>
    private PublishedInfo _transactUser;

	/// <summary>
	/// Assigned by the constructor, so it refers to the most recently built instance, and reset to
	/// null in Dispose.
	/// </summary>
	public static OrdenMemberManager Singleton
	{
		get;
		private set;
	}

    private readonly UnityClient.INetworkManager _networkManager;
    private readonly CompositeDisposable _disposables = new CompositeDisposable ();
    private readonly QuaneRel.Profiles.Orden.OrdenEventManager _ordenEventManager;

    /// <summary>
    /// Callback fields for Join, CancelJoin and Leave. Response lambdas read the field when the
    /// response arrives, so a newer call on the same flow replaces the callback that an earlier,
    /// still pending response will invoke.
    /// </summary>
    private JoinLeaveDelegate _joinCB;
    private JoinLeaveDelegate _unrequestCB;
    private JoinLeaveDelegate _leaveCB;

    /// <summary>
    /// Only stores dependencies and publishes Singleton; no event subscription happens until
    /// Configure is called.
    /// </summary>
    public OrdenMemberManager (UnityClient.INetworkManager networkManager, QuaneRel.Profiles.Orden.OrdenEventManager ordenEventManager)
	{
		Singleton			 = this;
		this._networkManager  = networkManager;
		this._ordenEventManager = ordenEventManager;
	}

	public void Configure ()
	{
		// These two subscriptions are paired with the unsubscriptions in Dispose; calling
		// Configure twice would add each handler twice.
		_networkManager.Client.MasterService.GuildService.OnMemberEntered				    += OnMemberEntered;
        _networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestAccepted   += OnClanAcceptRequest;

        _ordenEventManager.Configure();

        // Runs the member-limit cleanup once at startup for the current in-guild state;
        // showMessage stays false, so no limit popup appears here.
        HandleClanMaxMembers(_networkManager.Client.MasterService.GuildService.InGuild);
	}

	/// <summary>
	/// Sends the invite and, only when the server answers with an unsuccessful result, looks up the
	/// invited user to pick an explanatory popup.
	/// </summary>
	public void Invite (PublishedInfo user)
	{
		SimpleLogger.Logger.Log (this, "query to invite user " + user.Id);

		_networkManager.Client.MasterService.GuildService.Admin.InviteOrAcceptJoin (user.Id).OnReceived += res => {

			// No result means no usable server answer, which is reported as a generic invitation
			// error.
			if (res.HasResult)
			{
				if (!res.Result.Success)
				{
					_networkManager.Client.MasterService.GetUser (user.Id).OnReceived += (victim) => {

						if (victim.HasResult && victim.Result.IsValid)
						{
							// A positive GuildId means the invitee already belongs to a guild;
							// comparing it with our own guild id chooses between the teammate and
							// other-clan messages.
							if (victim.Result.GuildId > 0)
							{
								SimpleLogger.Logger.Log (this, "Invite to user " + user.Id + " is forbidden: already in guild " + victim.Result.GuildId);

                                DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);

                                if (victim.Result.GuildId == _networkManager.Client.MasterService.GuildService.Guild.Id)
                                {
									DialogPopup.Show(DialogPopup.WHITE + Language.Get("CLAN_USER_ALREADY_TEAMMATE") + DialogPopup.ENDCLR);
								}
								else
								{
                                    DialogPopup.Show(DialogPopup.WHITE + Language.Get("CLAN_USER_IN_OTHER_CLAN") + DialogPopup.ENDCLR);
                                }
							}
							else
							{
								// The invitee has no guild, so the failed invite is treated and
								// logged as a repeated invite to the same user.
								SimpleLogger.Logger.Log (this, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + " tried to invite user " + user.Id + " twice");

                                DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                                DialogPopup.Show(DialogPopup.WHITE + Language.Get("CLAN_USER_ALREADY_INVITED") + DialogPopup.ENDCLR);
                            }

						}
						else
						{
							SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", cannot invite user " + user.Id + " (E4402)");

                            DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                            DialogPopup.Show(Language.Get("CLAN_INVITATION_ERROR"));
						}
					};
				}
			}
			else
			{
				SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", cannot invite user " + user.Id + " (E4401)");

                DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("CLAN_INVITATION_ERROR"));
            }
		};
	}




	/// <summary>
	/// Stores the user and opens a confirmation; ApproveConfirmed runs only if the player confirms.
	/// </summary>
	public void Approve (PublishedInfo user)
	{
		_transactUser = user;
        DialogPopup.Init(ApproveConfirmed, null, DialogPopup.ButtonColor.GREEN);
        DialogPopup.Show(string.Format(Language.Get("CLAN_SURE_TO_APPROVE"), (DialogPopup.GREEN + user.Nickname + DialogPopup.ENDCLR)), false);
	}

	/// <summary>
	/// Uses the same InviteOrAcceptJoin call as Invite, here aimed at a user who sent a join
	/// request. Like the other confirm handlers it returns true to the popup.
	/// </summary>
	private bool ApproveConfirmed ()
	{
		SimpleLogger.Logger.Log (this, "query to approve user " + _transactUser.Id);
		_networkManager.Client.MasterService.GuildService.Admin.InviteOrAcceptJoin (_transactUser.Id).OnReceived += (result) => {

			// Only the presence of a result is checked here; the Success flag that Invite reads is
			// not inspected.
			if (result.HasResult)
			{
			    SimpleLogger.Logger.Log(this, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", approved user " + _transactUser.Nickname);
            }
            else
			{
                SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", can't approve user " + _transactUser.Nickname + " (E4403)");
			}
		};

        return true;
	}



	/// <summary>
	/// Same confirmation pattern as Approve, with CancelInviteConfirmed as the confirm handler.
	/// </summary>
	public void CancelInvite (PublishedInfo user)
	{
		_transactUser = user;
        DialogPopup.Init(CancelInviteConfirmed, null, DialogPopup.ButtonColor.GREEN);
        DialogPopup.Show(string.Format(Language.Get("CLAN_SURE_TO_CANCEL_INVITATION"), (DialogPopup.GREEN + user.Nickname + DialogPopup.ENDCLR)), false);
	}




	public void Reject (PublishedInfo user)
	{
		_transactUser = user;
        DialogPopup.Init(RejectUserConfirmed, null, DialogPopup.ButtonColor.GREEN);
        DialogPopup.Show(string.Format(Language.Get("MEMBER_SURE_TO_REJECT"), (DialogPopup.GREEN + user.Nickname + DialogPopup.ENDCLR)), false);
	}




	public void Remove (PublishedInfo user)
	{
		_transactUser = user;
        DialogPopup.Init(RemoveConfirmed, null, DialogPopup.ButtonColor.GREEN);
        DialogPopup.Show(string.Format(Language.Get("MEMBER_SURE_TO_REMOVE"), (DialogPopup.GREEN + user.Nickname + DialogPopup.ENDCLR)), false);
	}




	/// <summary>
	/// CancelInviteConfirmed, RejectUserConfirmed and RemoveConfirmed all send RejectUser for
	/// _transactUser; they differ only in log text and error code.
	/// </summary>
	private bool CancelInviteConfirmed ()
	{
		SimpleLogger.Logger.Log (this, "query to canvel invite of user " + _transactUser.Id);
		_networkManager.Client.MasterService.GuildService.Admin.RejectUser (_transactUser.Id).OnReceived += (result) => {

			// The response carries a boolean; true is logged as done, false as an error with this
			// handler's code.
			if (result.Result)
			{
				SimpleLogger.Logger.Log (this, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", rejected an invite of user " + _transactUser.Nickname);
			}
			else
			{
                SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", can't reject an invitate of user " + _transactUser.Nickname + " (E4404)");
			}
		};

        return true;
	}

	private bool RejectUserConfirmed ()
	{
		SimpleLogger.Logger.Log (this, "query to reject request of user " + _transactUser.Id);
		_networkManager.Client.MasterService.GuildService.Admin.RejectUser (_transactUser.Id).OnReceived += (result) => {

			if (result.Result)
			{
				SimpleLogger.Logger.Log (this, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", rejected a request of user " + _transactUser.Nickname);
			}
			else
			{
				SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", can't reject a request of user " + _transactUser.Nickname + " (E4405)");
			}
		};

        return true;
    }

	private bool RemoveConfirmed ()
	{
		SimpleLogger.Logger.Log (this, "query to remove user " + _transactUser.Id);
		_networkManager.Client.MasterService.GuildService.Admin.RejectUser (_transactUser.Id).OnReceived += (result) => {

			if (result.Result)
			{
				SimpleLogger.Logger.Log (this, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", removed user " + _transactUser.Nickname);
			}
			else
			{
				SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, "Guild " + _networkManager.Client.MasterService.GuildService.Guild.Id + ", can't remove user " + _transactUser.Nickname + " (E4406)");
			}
		};

        return true;
    }

	/// <summary>
	/// The Admin level is not set through SetUserPromotionLevel but through SetOwner, which hands
	/// the guild to that user; the response of either call is not observed.
	/// </summary>
	public void Promote (PublishedInfo user, QuaneRel.Db.Model.Entities.GuildPromotion.Level promotionLevel)
	{
        SimpleLogger.Logger.Log(this, "Promote user  " + user.Id + " to " + promotionLevel);

        if (promotionLevel == QuaneRel.Db.Model.Entities.GuildPromotion.Level.Admin)
        {
            _networkManager.Client.MasterService.GuildService.Admin.SetOwner(user.Id);
        }
        else
        {
            _networkManager.Client.MasterService.GuildService.Admin.SetUserPromotionLevel(user.Id, promotionLevel);
        }
	}

	public void Join (string guildName, JoinLeaveDelegate callback = null)
	{
		// Stored before the request so the response lambda below can report to it.
		_joinCB = callback;


        _networkManager.Client.MasterService.GuildService.Join(guildName).OnReceived += (result) => {

			if (result.HasResult)
			{
				// Joined and Requested are the two success outcomes; every other response value
				// falls to the default diagnosis branch.
				switch (result.Result.Response)
				{
                    case GuildJoinResponse.ResponseType.Joined:
                    {
                        SimpleLogger.Logger.Log(this, _networkManager.Client.User.DbEntity.Nickname + " did join to guild " + guildName);
                        // Confirming the joined popup attempts the first-join reward, with
                        // showDialog false so the reward is fetched without a second popup.
                        DialogPopup.Init(() => {
                            TryShowJoinReward();
                            return true;
                        }, DialogPopup.ButtonColor.BLUE);
                        DialogPopup.Show(string.Format(Language.Get("CLAN_YOU_BECOME_MEMBER"), (DialogPopup.GREEN + result.Result.Guild.Name + DialogPopup.ENDCLR)));

                        if (_joinCB != null)
                        {
                            _joinCB(1);
                        }

                        break;
                    }

                    case GuildJoinResponse.ResponseType.Requested:
                    {
                        SimpleLogger.Logger.Log(this, _networkManager.Client.User.DbEntity.Nickname + " did request to guild " + guildName);

                        // Listeners on User_RequestSentResponse receive the guild the pending
                        // request now points to.
                        _ordenEventManager.User_RequestSentResponse.OnNext(result.Result.Guild);

                        DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                        DialogPopup.Show(string.Format(Language.Get("CLAN_WAITING_APPROVAL"), (DialogPopup.GREEN + result.Result.Guild.Name + DialogPopup.ENDCLR)));

                        if (_joinCB != null)
                        {
                            _joinCB(2);
                        }


                        break;
                    }


                    default:
					{
						Debug.LogError ("join error response: <" + result.Result.Response + ">");

                        DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);

                        // If the player is still in a guild the failure is explained as already
                        // being a member; otherwise the target guild is fetched to test whether it
                        // is full.
                        if (_networkManager.Client.MasterService.GuildService.InGuild)
						{
							SimpleLogger.Logger.Log (this, _networkManager.Client.User.DbEntity.Nickname + " failed join to guild " + guildName + " (he isn't clanfree)");
                            DialogPopup.Show(Language.Get("CLAN_CANT_JOIN_ALREADY_IN_CLAN"));
						}
						else
						{
							_networkManager.Client.MasterService.GuildService.RetrieveGuildInfo (guildName).OnReceived += (res) => {

								if (res.HasResult && res.Result.IsValid && res.Result.Members != null)
								{
									// Full means members at or above GuildMaxUsers: with a limit
									// of 30, a guild of 30 members gives the members-max message
									// and one of 29 gives the unknown-error message.
									if (res.Result.Members.Length >= _networkManager.Client.StaticData.GuildMaxUsers)
									{
										SimpleLogger.Logger.Log (this, _networkManager.Client.User.DbEntity.Nickname + " failed join to guild " + guildName + " (guild is full)");
                                        DialogPopup.Show(Language.Get("ORDEN_CANT_JOIN_MEMBERS_MAX"));
									}
									else
									{
                                        SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, _networkManager.Client.User.DbEntity.Nickname + " failed join to guild " + guildName + ", and cannot retrieve guild info (E4207)");
                                        DialogPopup.Show(Language.Get("CLAN_UNKNOWN_JOIN_ERROR"));
                                    }
								}
								else
								{
									SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, _networkManager.Client.User.DbEntity.Nickname + " failed join to guild " + guildName + ", and cannot retrieve guild info (E4207)");
                                    DialogPopup.Show(Language.Get("CLAN_UNKNOWN_JOIN_ERROR"));
                                }
							};
						}

                        // The callback gets 0 right away, before the RetrieveGuildInfo answer
                        // above arrives and its popup shows.
                        if (_joinCB != null)
                        {
                            _joinCB(0);
                        }

                        break;
					}
				}


			}
			else
			{
				SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, _networkManager.Client.User.DbEntity.Nickname + " failed join to guild " + guildName + " (no server response) (E4408)");

                Debug.LogError ("can't join guild");
                DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("CLAN_CANT_JOIN_ADMIN_PROBLEMS_JOIN"));

                if (_joinCB != null)
                {
                    _joinCB(0);
                }
            }
        };
	}

    /// <summary>
    /// Returns true when the server flags a first-join reward as collectable, and false without
    /// side effects otherwise. On true, the header stops automatic stat updates until the reward
    /// popup flow turns them back on.
    /// </summary>
    public bool TryShowJoinReward(bool showDialog = false)
    {
        if (_networkManager.Client.MasterService.GuildService.CanCollectFirstJoinReward)
        {
            // Read now and captured, so the amount shown later comes from static data at this
            // moment, not from the server response.
            int joinReward = _networkManager.Client.StaticData.GuildFirstJoinRewardGold;

            HeaderContext.ManualStatUpdate = true;
            
            if (showDialog)
            {
                string clanName;
                // A non-positive guild id is treated as no guild data loaded, so a generic
                // localized clan name replaces the guild name.
                if (_networkManager.Client.MasterService.GuildService.Guild.Id <= 0)
                {
                    clanName = DialogPopup.WHITE + Language.Get("CLAN_A_CLAN") + DialogPopup.ENDCLR;
                }
                else
                {
                    clanName = _networkManager.Client.MasterService.GuildService.Guild.Name;
                }

                // Confirming this popup starts the reward retrieval; the handler returns false to
                // the popup, unlike the confirm handlers that return true.
                DialogPopup.Init(() => {
                    ShowJoinReward(joinReward);
                    return false;
                }, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(string.Format(Language.Get("YOU_TAKEN_INTO_CLAN"), clanName) + "\n" + Language.Get("FB_INSPIRE_FEW_GEMS"));

            }
            else
            {
                ShowJoinReward(joinReward);
            }



            return true;
        }

        return false;
    }

    /// <summary>
    /// Asks the server for the reward and, on response, closes any open dialog and shows
    /// CollectedPopup either way. Only a successful response with a positive value adds an item;
    /// for example a value of 50 adds a crystals entry labelled " +50".
    /// </summary>
    private void ShowJoinReward(int value)
    {
        _networkManager.Client.MasterService.GuildService.RetrieveFirstJoinReward().OnReceived += (res) => {
            DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
            DialogPopup.ClosePopup();

            SimpleLogger.Logger.Log(this, "First join reward collected: " + (res.HasResult && res.Result));

            if (res.HasResult && res.Result && value > 0)
            {

                CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Crystals, string.Empty, " +" + value));
                // SetHeaderAutomatic is attached to OnClose so the header refreshes only after the
                // player dismisses the reward popup.
                CollectedPopup.OnClose += SetHeaderAutomatic;
                CollectedPopup.Show(animate: false);
                              
            }
            else
            {
                CollectedPopup.Show(animate: false);
                // Nothing was credited, so automatic header updates are restored at once instead
                // of waiting for OnClose.
                HeaderContext.ManualStatUpdate = false;
            }
        };
    }

    private void SetHeaderAutomatic()
    {
        // Detaches itself first, so one reward popup triggers exactly one header refresh.
        CollectedPopup.OnClose -= SetHeaderAutomatic;

        HeaderContext.Coins = _networkManager.Client.User.DbEntity.Coins;
        // The header's crystal count is filled from the user's Gold field, matching the crystals
        // item added in ShowJoinReward.
        HeaderContext.Crystals = _networkManager.Client.User.DbEntity.Gold;
        HeaderContext.ManualStatUpdate = false;
    }

    public void CancelJoin (JoinLeaveDelegate callback = null)
	{
		_unrequestCB = callback;
        DialogPopup.Init(CancelJoinConfirmed, null, DialogPopup.ButtonColor.GREEN);
        DialogPopup.Show(Language.Get("CLAN_SURE_CANCEL_REQUEST"), false);
	}
	private bool CancelJoinConfirmed()
	{
		SimpleLogger.Logger.Log (this, "query to cancel own request");

        // Captured before the request so the log line and event use the guild that was pending
        // when the player confirmed.
        var reqGuild = _networkManager.Client.MasterService.GuildService.GuildJoinRequested;

        _networkManager.Client.MasterService.GuildService.CancelJoinRequest().OnReceived += (result) => {

			if (result.HasResult && result.Result)
			{
				SimpleLogger.Logger.Log (this, _networkManager.Client.User.DbEntity.Nickname + " cancelled request to guild " + reqGuild.Id);

                // On success, listeners get the guild whose request was withdrawn, and the
                // callback receives 1.
                _ordenEventManager.User_CancelJoinResponse.OnNext(reqGuild);

                if (_unrequestCB != null)
                {
                    _unrequestCB(1);
                }

            }
			else
			{
				SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, "cannot cancel join request to guild " + reqGuild.Id + " (E4409)");

                DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("CLAN_CANT_JOIN_ADMIN_PROBLEMS_CANCEL_REQUEST"));

                if (_unrequestCB != null)
                {
                    _unrequestCB(0);
                }
            }
        };

        return true;
	}

	public void Leave (JoinLeaveDelegate callback = null)
	{
		_leaveCB = callback;

		// Not being in a guild ends the flow at once with 0 and no popup.
		if (!_networkManager.Client.MasterService.GuildService.InGuild)
		{
			if (_leaveCB != null)
			{
				_leaveCB (0);
			}

			return;
		}

		var guild					 = _networkManager.Client.MasterService.GuildService.Guild;
		bool isAdmin				 = guild.AdminId == _networkManager.Client.User.DbEntity.Id;

        // An admin may leave only when alone: with Members.Length of 1 the delete-clan
        // confirmation opens, while 3 members block with a message and a 0 result.
        if (isAdmin && _networkManager.Client.MasterService.GuildService.Guild.Members.Length > 1)
		{
            DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
            DialogPopup.Show(Language.Get("CLAN_CANT_REMOVE_BEFORE_DELETE_ALL_MEMBERS"));

            if (_leaveCB != null)
            {
                _leaveCB(0);
            }
        }
        else
        {
            DialogPopup.Init(LeaveConfirmed, null, DialogPopup.ButtonColor.GREEN);
            DialogPopup.Show(isAdmin ? Language.Get("CONFIRM_DELETE_CLAN") : Language.Get("CONFIRM_LEAVE_CLAN"), false);
        }
	}
	private bool LeaveConfirmed ()
	{
        // Guild and admin status are read again at confirm time, and guild is captured for the
        // logs and event in the response lambda.
        var							guild			 = _networkManager.Client.MasterService.GuildService.Guild;
		bool						IsAdmin			 = guild.AdminId == _networkManager.Client.User.DbEntity.Id;

		SimpleLogger.Logger.Log (this, "query to leave guild " + guild.Id);
		_networkManager.Client.MasterService.GuildService.Leave ().OnReceived += (result) => {

			if (result.Result)
			{
				SimpleLogger.Logger.Log (this, "did leave guild " + guild.Id);

				// Only a non-admin departure is published on User_LeaveGuildResponse; the admin
				// case reports 1 to the callback and no event.
				if (!IsAdmin)
				{
					_ordenEventManager.User_LeaveGuildResponse.OnNext(guild);

					if (_leaveCB != null)
					{
						_leaveCB (2);
					}
				}
				else
				{
					if (_leaveCB != null)
					{
						_leaveCB (1);
					}
				}



			}
			else
			{
				SimpleLogger.Logger.Log (this, SimpleLogger.Logger.Level.Error, "failed to leave guild " + guild.Id + "(E4410)");

                DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                DialogPopup.Show(Language.Get("CLAN_CANT_LEAVE_ADMIN_PROBLEMS"));


                if (_leaveCB != null)
                {
                    _leaveCB(0);
                }
            }
        };

        return true;
	}


	/// <summary>
	/// A user already carrying our own guild id causes no action; any other user runs the
	/// member-limit check with its popup enabled.
	/// </summary>
	private void OnMemberEntered (PublishedInfo user)
	{
        if (user.GuildId == _networkManager.Client.MasterService.GuildService.Guild.Id)
        {
            return;
        }

        HandleClanMaxMembers(true, true);
    }

	private void OnClanAcceptRequest(PublishedInfo user)
	{
        // Resets the passed object before forwarding, so OnMemberEntered compares 0 with our guild
        // id; with our id 12, a user arriving with GuildId 12 becomes 0 and the limit check runs.
        user.GuildId = 0;
        user.GuildPromotionLevel = QuaneRel.Db.Model.Entities.GuildPromotion.Level.None;
        OnMemberEntered(user);
    }

    /// <summary>
    /// Outside a guild, rejects received invites from guilds that are full or return no member
    /// list, then checks the player's own pending request. Inside a full guild, rejects outstanding
    /// join requests and sent invites, each set only if the player's rank allows it.
    /// </summary>
    public void HandleClanMaxMembers(bool inGuild, bool showMessage = false)
    {
        if (!inGuild)
        {
            var allReqs = _networkManager.Client.MasterService.GuildService.GuildInvites;
            foreach (var guild in allReqs)
            {
                // Each invite starts its own guild lookup; the foreach variable is per iteration,
                // so every lambda logs its own guild id.
                _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(guild.Id).OnReceived += (res) => {

                    if (res.HasResult && res.Result.IsValid)
                    {
                        // A null member list is treated the same as a full guild.
                        if (res.Result.Members == null || res.Result.Members.Length >= _networkManager.Client.StaticData.GuildMaxUsers)
                        {
                            _networkManager.Client.MasterService.GuildService.RejectInvite(res.Result).OnReceived += (invRes) => {
                                SimpleLogger.Logger.Log(this, "cancel invite of guild " + guild.Id + ": " + ((invRes.HasResult && invRes.Result) ? "done" : "failed"));

                                if (invRes.HasResult && invRes.Result)
                                {
                                    _ordenEventManager.User_RejectInviteResponse.OnNext(res.Result);
                                }

                            };
                        }
                    }
                    else
                    {
                        SimpleLogger.Logger.Log(this, SimpleLogger.Logger.Level.Error, "cannot retrieve guild info " + guild.Id + " (E4411)");
                    }
                };
            }

            // Runs right after the lookups are sent, not after they finish, with startUp true so
            // no request-rejected event is raised.
            CheckMyRequest(true);
        }
        else
        {
            var members = _networkManager.Client.MasterService.GuildService.Guild.Members;
            // The cleanup below runs only when our guild is at or over GuildMaxUsers or has no
            // member list.
            if (members == null || members.Length >= _networkManager.Client.StaticData.GuildMaxUsers)
            {
                // Admin and Legend may clear join requests; the wider set below adds Veteran,
                // Promoter and Inviter and governs sent invites only.
                bool canRemoveRequests = _networkManager.Client.User.DbEntity.GuildPromotionLevel == QuaneRel.Db.Model.Entities.GuildPromotion.Level.Admin
                                      || _networkManager.Client.User.DbEntity.GuildPromotionLevel == QuaneRel.Db.Model.Entities.GuildPromotion.Level.Legend;


                bool canRemoveAll = canRemoveRequests
                                    || _networkManager.Client.User.DbEntity.GuildPromotionLevel == QuaneRel.Db.Model.Entities.GuildPromotion.Level.Veteran
                                    || _networkManager.Client.User.DbEntity.GuildPromotionLevel == QuaneRel.Db.Model.Entities.GuildPromotion.Level.Promoter
                                    || _networkManager.Client.User.DbEntity.GuildPromotionLevel == QuaneRel.Db.Model.Entities.GuildPromotion.Level.Inviter;

                if (showMessage)
                {
                    // The limit popup appears only when there is at least one invite or request
                    // the player's rank lets them clear.
                    if ((canRemoveAll && _networkManager.Client.MasterService.GuildService.Admin.Invites.Count() > 0)
                     || (canRemoveRequests && _networkManager.Client.MasterService.GuildService.Admin.JoinRequests.Count() > 0))
                    {
                        DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                        DialogPopup.Show(Language.Get("CLAN_ACHIEVED_MEMBER_LIMIT"));
                    }
                }

                if (canRemoveRequests)
                {
                	using (var e = _networkManager.Client.MasterService.GuildService.Admin.JoinRequests.GetEnumerator())
                	{
                		while (e.MoveNext())
                		{
							var req = e.Current;

	                        // Ids that are not positive and users already in the member list are
	                        // skipped; req is declared inside the loop, so each log lambda keeps
	                        // its own user.
	                        if (req.Id > 0 && (members == null || !members.Any(x => x.Id == req.Id)))
	                        {
	                            _networkManager.Client.MasterService.GuildService.Admin.RejectUser(req.Id).OnReceived += (rejectR) => {
	                                SimpleLogger.Logger.Log(this, "reject request of user " + req.Id + ": " + ((rejectR.HasResult && rejectR.Result) ? "done" : "failed"));
	                            };
	                        }
	                    }
	                }
                }

                if (canRemoveAll)
                {
					using (var e = _networkManager.Client.MasterService.GuildService.Admin.Invites.GetEnumerator())
					{
						while (e.MoveNext())
						{
							var inv = e.Current;

		                    // Same filter as for join requests, applied to invites sent by the
		                    // guild.
		                    if (inv.Id > 0 && (members == null || !members.Any(x => x.Id == inv.Id)))
		                    {
		                        _networkManager.Client.MasterService.GuildService.Admin.RejectUser(inv.Id).OnReceived += (rejectI) => {
		                            SimpleLogger.Logger.Log(this, "reject invite of user " + inv.Id + ": " + ((rejectI.HasResult && rejectI.Result) ? "done" : "failed"));
		                        };
		                    }
		                }
		            }
                }


            }
        }
    }



    /// <summary>
    /// If the player has a pending request to a guild with a positive id, fetches that guild and
    /// withdraws the request once the guild is full or returns no member list. startUp suppresses
    /// the request-rejected event but not the cancel event.
    /// </summary>
    public void CheckMyRequest(bool startUp = false)
    {
        var gid = _networkManager.Client.MasterService.GuildService.GuildJoinRequested.Id;

        if (gid > 0)
        {
            _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(gid).OnReceived += (res) => {

                if (res.HasResult && res.Result.IsValid)
                {
                    if (res.Result.Members == null || res.Result.Members.Length >= _networkManager.Client.StaticData.GuildMaxUsers)
                    {
                        // Read when the guild info arrives, so the cancel event carries the
                        // request state at that moment.
                        var reqGuild = _networkManager.Client.MasterService.GuildService.GuildJoinRequested;
                        _networkManager.Client.MasterService.GuildService.CancelJoinRequest().OnReceived += (cancel) => {
                            SimpleLogger.Logger.Log(this, "cancel the guild request: " + ((cancel.HasResult && cancel.Result) ? "done" : "failed"));

                            if (cancel.HasResult && cancel.Result)
                            {
                                if (!startUp)
                                {
                                    _ordenEventManager.User_RequestRejectedResponse.OnNext(res.Result);
                                }

                                _ordenEventManager.User_CancelJoinResponse.OnNext(reqGuild);
                            }
                            
                        };
                    }
                }
                else
                {
                    SimpleLogger.Logger.Log(this, SimpleLogger.Logger.Level.Error, "cannot retrieve guild info " + gid + " (E4212)");
                }
            };
        }

    }




	#region IDisposable implementation

	public void Dispose ()
	{
		// Clears Singleton and removes the two event handlers added in Configure; response
		// handlers already attached to pending requests stay attached.
		Singleton													 = null;
		_disposables.Clear ();

		_networkManager.Client.MasterService.GuildService.OnMemberEntered				 -= OnMemberEntered;
        _networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestAccepted    -= OnClanAcceptRequest;
    }

	#endregion


}
