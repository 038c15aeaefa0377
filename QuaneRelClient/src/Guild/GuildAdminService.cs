/*
 * Client-side guild administration: sends guild admin requests to the master server and keeps
 * local lists of pending invites, join requests and available badge presets in step with the
 * replies and with events the server pushes. Each request method sends an operation through
 * OpCustom or RequestAsync and returns an OperationResult at once. A handler added to
 * ResponsesHandlingQueue later stores Result from the reply's ReturnCode, and the delegate given
 * to the OperationResult applies local changes for that value. InitData seeds the lists, and
 * TryHandleEvent applies pushed updates and raises the matching events. State is shared with the
 * user's entity through the Guild property and with GuildService through its _members list.
 */
using QuaneRel.Db.Model.Entities;
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.Db.Model.Entities.Static;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Events.Master;
using QuaneRel.Operations.Master;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneRel.Client.Serialization;
using QuaneRel.Shared;
using System;
using OpCode = QuaneRel.Operations.Master.OperationCode;
using PublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;
using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;

namespace QuaneRel.Client.Guild
{
    public class GuildAdminService
    {
        private readonly QuaneRelClient _client;
        private readonly GuildService  _guildService;
        public QuaneRelClient Client { get { return _client;} }
        /// <summary>
        /// Badge presets the guild can use: replaced by the admin data event, grown by a successful
        /// preset purchase, and cleared by Reset or by InitData when the user is neither admin nor
        /// legend.
        /// </summary>
        private readonly HashSet<GuildBadgePresetInfo> _badges = new HashSet<GuildBadgePresetInfo>();
        /// <summary>
        /// Backing list for JoinRequests; the constructor wraps it in a ReadOnlyCollection, so the
        /// public view sees every later change made here.
        /// </summary>
        private readonly List<PublishedInfo>           _joinRequests=new List<PublishedInfo>();
        /// <summary>
        /// Backing list for Invites, wrapped the same way as _joinRequests.
        /// </summary>
        private readonly List<PublishedInfo>           _invites=new List<PublishedInfo>();

        /// <summary>
        /// Event codes matched against photonEvent.Code in TryHandleEvent.
        /// </summary>
        private const byte GuildUserRejectInviteMethod = 8;
        private const byte GuildUserLeftGuildMethod = 9;
        private const byte GuildUserChangePublicDataMethod = 10;
        private const byte GuildUserIssueInviteMethod = 11;
        private const byte GuildUserRequestJoinMethod = 16;
        private const byte GuildUserCancelJoinRequestMethod = 17;
        private const byte GuildUserAcceptJoinRequestMethod = 18;
        private const byte GuildAdmidDataMethod = 21;

        /// <summary>
        /// Throws on either null argument, then subscribes to master authentication so the login
        /// counters are refreshed on every master login.
        /// </summary>
        internal GuildAdminService(QuaneRelClient client, GuildService guildService)
        {
            if(client==null)throw new ArgumentNullException("client");
            if(guildService==null)throw new ArgumentNullException("guildService");
            _client = client;
            _guildService = guildService;
            JoinRequests = new ReadOnlyCollection<PublishedInfo>(_joinRequests);
            Invites = new ReadOnlyCollection<PublishedInfo>(_invites);
            client.MasterService.OnProcessingMasterAuthenticateResponse += MasterService_OnProcessingMasterAuthenticateResponse;
        }

        private void MasterService_OnProcessingMasterAuthenticateResponse(QuaneRelClient sender, AuthenticateResponse args)
        {
            // Both counters are overwritten with the values from the latest authenticate response.
            LoginGuildJoinCounter=args.GuildUserJoinCounter;
            LoginGuildLeaveCounter=args.GuildUserLeaveCounter;
        }

        public int LoginGuildJoinCounter{get;private set;}
        public int LoginGuildLeaveCounter{get;private set;}
        

        /// <summary>
        /// Reads and writes the current user's guild info; callers here read it, change fields and
        /// assign it back through the setter.
        /// </summary>
        private GuildPublishedInfo Guild
        {
            get { return _client.User.DbEntity.GuildPublishedInfo; }
            set { _client.User.DbEntity.GuildPublishedInfo = value; }
        }

        /// <summary>
        /// True for the guild admin, or for a member of a valid guild whose promotion level is
        /// Legend.
        /// </summary>
        public bool IsAdminOrLegend
        {
            get { return IsAdmin || (Guild.IsValid && _client.User.DbEntity.GuildPromotionLevel == GuildPromotion.Level.Legend); }
        } 

        public bool IsAdmin
        {
            // Guild.IsValid is checked first, so Admin is only compared against the user's id when
            // the user is in a valid guild.
            get { return Guild.IsValid && Guild.Admin.Id == _client.User.DbEntity.Id; }
        }

        public event Action<PublishedInfo> OnInviteAccepted;
        public event Action<PublishedInfo> OnInviteIssued;
        public event Action<PublishedInfo> OnInviteRejected;
        public event Action<PublishedInfo> OnInviteCancelled;
        public event Action<PublishedInfo> OnJoinRequestCancelled;
        public event Action<PublishedInfo> OnJoinRequestAccepted;
        public event Action<PublishedInfo> OnJoinRequested;
        /// <summary>
        /// Returns a new array on each call, so callers get a snapshot that later badge changes do
        /// not alter.
        /// </summary>
        public GuildBadgePresetInfo[] AvailableBadgePresets{get {return _badges.ToArray();} }
        public IList<PublishedInfo> JoinRequests{get; private set;}

        public IList<PublishedInfo> Invites { get; }

        public event Action<GuildAdminInitDataEvent> OnAdminDataInitialized; 


        /// <summary>
        /// Replaces both lists with the event's contents. Badges are kept for admins and legends,
        /// so the set filled by the admin data event survives; for anyone else it is emptied.
        /// </summary>
        internal void InitData(GuildInternalDataEvent e)
        {
            _invites.Clear();
            _invites.AddRange(e.Invites);
            _joinRequests.Clear();
            _joinRequests.AddRange(e.Requests);
            if (!IsAdminOrLegend)
            {
                _badges.Clear();
            }
        }


        /// <summary>
        /// Buys or applies a badge preset. It throws when not on the master server and returns
        /// false at once if the request cannot be sent.
        /// </summary>
        public IOperationResult<bool> SetBadge(GuildBadgePresetInfo preset)
        {
            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer) throw new InvalidOperationException("Not connected to master server");
            if (!_client.OpCustom(OpCode.GuildSetBadgeByPreset, new GuildSetBadgeByPresetRequest() { PresetId = preset.Id }, true))
            {
                return new OperationResult<bool>(false);
            }
            var p = _client.StaticData.GuildBadgePresets[preset.Id];
            // Checked before the reply arrives: true when the preset is not yet in _badges, which
            // decides whether the user is charged.
            var newBadge = _badges.All(b => b.Id != preset.Id);

           



            // On success an unowned preset is added and its price deducted, e.g. coins 100 and
            // gold 5 give ChangeCurrencies(-100, -5); an owned preset is applied free. Either way
            // custom badge data is cleared and the preset id set.
            var result = new OperationResult<bool>(rr =>
            {
                if (rr)
                {
                    if (newBadge)
                    {
                        _badges.Add(p);
                        _client.MasterService.CurrenciesService.ChangeCurrencies(-p.CoinsPrice, -p.GoldPrice);
                    }

                    var info = Guild;
                    info.BadgeCustomData = null;
                    info.GuildBadgePresetInfoId = p.Id;
                    Guild = info;

                }
            });
            // ReturnCode 0 is the only success value; any other code stores false.
            _client.ResponsesHandlingQueue[OpCode.GuildSetBadgeByPreset] += rr =>
            {
                result.Result = rr.ReturnCode == 0;
            };
            return result;
        }
        /// <summary>
        /// Custom-badge counterpart: it throws on null data, stores the data and clears the preset
        /// id, the reverse of the preset overload, and changes no currencies.
        /// </summary>
        public IOperationResult<bool> SetBadge(string data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer) throw new InvalidOperationException("Not connected to master server");
            if (!_client.OpCustom(OpCode.GuildSetBadgeCustom, new GuildSetBadgeCustomRequest() { Data = data }, true))
            {
                return new OperationResult<bool>(false);
            }


            var result = new OperationResult<bool>(rr =>
            {
                if (rr)
                {
                    var info = Guild;
                    info.BadgeCustomData = data;
                    info.GuildBadgePresetInfoId = null;
                    Guild = info;
                }
            });
            _client.ResponsesHandlingQueue[OpCode.GuildSetBadgeCustom] += rr =>
            {
                result.Result = rr.ReturnCode == 0;
            };
            return result;
        }

        /// <summary>
        /// Invites a user by nickname, or accepts that user's join request. If sending fails, a
        /// default response object is returned instead of null.
        /// </summary>
        public IOperationResult<GuildInviteOrAcceptJoinResponse> InviteOrAcceptJoin(string nickName)
        {
            if (!_client.OpCustom(OpCode.GuildInviteOrAcceptJoin,
                new GuildInviteOrAcceptJoinRequest() { NickName = nickName},true))
            {
                return new OperationResult<GuildInviteOrAcceptJoinResponse>(new GuildInviteOrAcceptJoinResponse());
            }
            var result = new OperationResult<GuildInviteOrAcceptJoinResponse>(ProcessInviteOrAcceptJoinResponse);
            _client.ResponsesHandlingQueue[OpCode.GuildInviteOrAcceptJoin] += rr =>
            {
                // A non-zero ReturnCode stores null, which ProcessInviteOrAcceptJoinResponse
                // ignores.
                result.Result = rr.ReturnCode == 0
                    ? DataContract.Response<GuildInviteOrAcceptJoinResponse>(rr.Parameters)
                    : null;
            };
            return result;

        }

        /// <summary>
        /// Same flow as the nickname overload, but the target is given by user id.
        /// </summary>
        public IOperationResult<GuildInviteOrAcceptJoinResponse> InviteOrAcceptJoin(int userId)
        {
            if (!_client.OpCustom(OpCode.GuildInviteOrAcceptJoin,
                new GuildInviteOrAcceptJoinRequest() { Id = userId }, true))
            {
                return new OperationResult<GuildInviteOrAcceptJoinResponse>(new GuildInviteOrAcceptJoinResponse());
            }
            var result = new OperationResult<GuildInviteOrAcceptJoinResponse>(ProcessInviteOrAcceptJoinResponse);
            _client.ResponsesHandlingQueue[OpCode.GuildInviteOrAcceptJoin] += rr =>
            {
                result.Result = rr.ReturnCode == 0
                    ? DataContract.Response<GuildInviteOrAcceptJoinResponse>(rr.Parameters)
                    : null;
            };
            return result;

        }

        public IOperationResult<bool> SetUserPromotionLevel(int userId, GuildPromotion.Level level)
        {
            // Only levels above None and up to Lowest are accepted, inclusive.
            if (level <= GuildPromotion.Level.None ||level>GuildPromotion.Level.Lowest ) throw new ArgumentOutOfRangeException("level");
	        // Nothing local is changed here; the result only carries whether the reply was OK.
	        return _client.RequestAsync(
		        OpCode.GuildSetUserPromotionLevel,
		        new GuildSetUserPromotionLevelRequest() {UserId = userId, Level = level},
		        false
		        ).ChainAsOkOrError();

        }
        /// <summary>
        /// Acts only on a successful reply with a valid user. The user info is configured first and
        /// written back into the response before the lists are updated.
        /// </summary>
        private void ProcessInviteOrAcceptJoinResponse(GuildInviteOrAcceptJoinResponse rr)
        {
            if (rr != null && rr.Success
                && rr.User.IsValid)
            {
                var u = _client.ConfigureUserInfo(rr.User, false);
                rr.User = u;
                // The user leaves the pending join requests whichever branch follows.
                _joinRequests.Remove(rr.User);
                // A user whose GuildId matches the current guild has joined, so they are added to
                // GuildService's members if not already there; otherwise the call was an invite
                // and the user is added to Invites unless one with the same Id exists.
                if (Guild.IsValid && u.GuildId == Guild.Id)
                {
                    if (!_guildService._members.Contains(rr.User))
                    {
                        _guildService._members.Add(rr.User);
                    }
                }
                else
                {
                    if (Invites.All(uu => uu.Id != rr.User.Id))
                    {
                        _invites.Add(rr.User);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a guild when the user has none, otherwise alters the current one. A default
        /// response is returned if the request cannot be sent.
        /// </summary>
        public IOperationResult<GuildCreateOrAlterResponse> CreateOrAlter(string flag, string country, string image, JoinStatus status, string name = "")
        {
            if (!_client.OpCustom(OpCode.GuildCreateOrAlter,
                new GuildCreateOrAlterRequest
                {
                    Flag = flag,
                    Country = country,
                    Image = image,
                    Name = name,
                    Status = status
                }, true))
            {
                return new OperationResult<GuildCreateOrAlterResponse>(new GuildCreateOrAlterResponse());
            }

            // Captured before the reply so the callback can tell creation from alteration, since
            // Guild is overwritten on success.
            var wasInGuild=Guild.IsValid;
            var result=new OperationResult<GuildCreateOrAlterResponse>(rr =>
            {
                // On success the returned guild is configured with static data and stored as the
                // user's guild. Only on creation is the creation gold price deducted and
                // GuildService told about the new guild.
                if (rr.Success)
                {
                    var guild = rr.Guild;
                    guild.Configure(_client.StaticData);
                    rr.Guild = guild;
                    Guild = rr.Guild;

                    if (!wasInGuild)
                    {
                        _client.MasterService.CurrenciesService.ChangeCurrencies(0,
                            -_client.StaticData.GuildCreationGoldPrice);
                        _guildService.HandleGuildCreated(rr.Guild);
                    } 
                }
            });
            _client.ResponsesHandlingQueue[OpCode.GuildCreateOrAlter]+= rr =>
            {

                // On an error code a response holding the current Guild with Success false is
                // built, so the callback never receives null from this path.
                result.Result = rr.ReturnCode == 0
                ? DataContract.Response<GuildCreateOrAlterResponse>(rr.Parameters)
                : new GuildCreateOrAlterResponse(){Guild = Guild,Success = false};
            };
            return result;

        }
        /// <summary>
        /// On success every join request and invite with this user id is removed locally.
        /// </summary>
        public IOperationResult<bool> RejectUser(int userId)
        {
            if (!_client.OpCustom(OpCode.GuildRejectUser,
                new GuildRejectUserRequest() { Id = userId}, true))
            {
                return new OperationResult<bool>(false);
            }
            var result = new OperationResult<bool>(rr =>
            {
                if (rr)
                {
                    _joinRequests.RemoveWhere(rq => rq.Id == userId);
                    _invites.RemoveWhere(invite => invite.Id == userId);
               }
            });
            _client.ResponsesHandlingQueue[OpCode.GuildRejectUser] += rr =>
            {
                result.Result = rr.ReturnCode == 0;
            };
            return result;
        }

        /// <summary>
        /// Naming yourself as owner returns false without sending.
        /// </summary>
        public IOperationResult<bool> SetOwner(int userId)
        {
            if( userId == _client.User.DbEntity.Id || !_client.OpCustom(OpCode.GuildSetOwner,
                new GuildSetOwnerRequest() { UserId = userId }, true))
            {
                return new OperationResult<bool>(false);
            }
            var result = new OperationResult<bool>(rr =>
            {
                if (rr)
                {
                    // After a successful handover the admin lists and badges are emptied via
                    // Reset.
                    Reset();
                }
            });
            _client.ResponsesHandlingQueue[OpCode.GuildSetOwner] += rr =>
            {
                result.Result = rr.ReturnCode == 0;
            };
            return result;
        }

        /// <summary>
        /// A null signature returns false without sending; on success the new signature is passed
        /// to GuildService.
        /// </summary>
        public IOperationResult<bool> SetSignature(string signature)
        {
            if (signature == null || !_client.OpCustom(OpCode.GuildSetSignature,
                new SetGuildSignatureRequest { Signature = signature }, true))
            {
                return new OperationResult<bool>(false);
            }
            var result = new OperationResult<bool>(rr =>
            { 
                var sig = signature;
                if(rr)_guildService.HandleSignatureChanged(sig);
            });
            _client.ResponsesHandlingQueue[OpCode.GuildSetSignature] += rr =>
            {
                result.Result = rr.ReturnCode == 0;
            };
            return result;
        }

        public IOperationResult<GuildSetNameResponse> ChangeGuildName(string gname)
        {
            // A null or empty name is not sent and is reported as NameAlreadyExists.
            if (string.IsNullOrEmpty(gname)) return new OperationResult<GuildSetNameResponse>(new GuildSetNameResponse(GuildSetNameResponse.ResponseType.NameAlreadyExists)) ;
            // ReturnCode 0 yields the parsed response; any other code yields null.
            return _client.RequestAsync(OpCode.GuildSetName, new GuildSetNameRequest() { Name = gname }, false).Chain(r =>
            {
                if (r.ReturnCode == 0)
                {
                    var v = DataContract.Response<GuildSetNameResponse>(r.Parameters);
                    var response = v.Response;
                    
                    return v;
                }
                return null;
            });

        }


        /// <summary>
        /// Empties join requests, invites and badges; called after a successful ownership transfer.
        /// </summary>
        internal void Reset()
        {
            _joinRequests.Clear();
            _invites.Clear();
            _badges.Clear();
        }



        /// <summary>
        /// Applies a pushed guild event to the local lists and raises the matching event. It
        /// returns true when the code was handled and false for any other code.
        /// </summary>
        internal bool TryHandleEvent(EventData photonEvent)
        {
            switch (photonEvent.Code)
            {
                // Invite accepted: the user's invites are removed by id, the user is appended to
                // GuildService's members without a duplicate check, and OnInviteAccepted is
                // raised.
                case GuildAdminService.GuildUserChangePublicDataMethod:
                    var e=DataContract.Event<PublicUsedDataEvent>(photonEvent);
                    e.Configure(_client.StaticData);
                    _invites.RemoveWhere(user => user.Id == e.User.Id);
                    _guildService._members.Add(e.User);
                    if(OnInviteAccepted!=null)OnInviteAccepted(e.User);
                    break;
                case GuildAdminService.GuildUserIssueInviteMethod:
                    var e2 = DataContract.Event<PublicUsedDataEvent>(photonEvent);
                    e2.Configure(_client.StaticData);
                    // An invite is added only when none with the same Id exists, but
                    // OnInviteIssued is raised either way.
                    if (Invites.All(iv => iv.Id != e2.User.Id))
                    {
                        _invites.Add(e2.User);
                    }
                    if (OnInviteIssued != null) OnInviteIssued(e2.User);
                    break;
                // Leave and reject share this path: both drop the user's invites by id, and the
                // code then picks OnInviteRejected for a reject or OnInviteCancelled for a leave.
                case GuildAdminService.GuildUserLeftGuildMethod:
                case GuildAdminService.GuildUserRejectInviteMethod:
                    var e3 = DataContract.Event<PublicUsedDataEvent>(photonEvent);
                    e3.Configure(_client.StaticData);
                    _invites.RemoveWhere(user => user.Id == e3.User.Id);
                    if (photonEvent.Code == GuildUserRejectInviteMethod && OnInviteRejected != null)
                    {
                        OnInviteRejected(e3.User);
                    }
                    else if (photonEvent.Code == GuildUserLeftGuildMethod && OnInviteCancelled != null)
                    {
                        OnInviteCancelled(e3.User);
                    }
                    break;
                case GuildAdminService.GuildUserCancelJoinRequestMethod:
                    var e4 = DataContract.Event<PublicUsedDataEvent>(photonEvent);
                    e4.Configure(_client.StaticData);
                    // Removal here uses List.Remove on the event's user object, not an id match as
                    // in RejectUser.
                    _joinRequests.Remove(e4.User);
                    if (OnJoinRequestCancelled != null)
                    {
                        OnJoinRequestCancelled(e4.User);
                    }
                    break;
                case GuildAdminService.GuildUserAcceptJoinRequestMethod:
                    var e5 = DataContract.Event<PublicUsedDataEvent>(photonEvent);
                    e5.Configure(_client.StaticData);
                    _joinRequests.Remove(e5.User);
                    if (OnJoinRequestAccepted != null)
                    {
                        OnJoinRequestAccepted(e5.User);
                    }
                    break;
                case GuildAdminService.GuildUserRequestJoinMethod:
                    var e6 = DataContract.Event<PublicUsedDataEvent>(photonEvent);
                    e6.Configure(_client.StaticData);
                    // The join request is appended without checking for an existing entry with the
                    // same user.
                    _joinRequests.Add(e6.User);
                    if (OnJoinRequested != null)
                    {
                        OnJoinRequested(e6.User);
                    }
                    break;


                // Admin data replaces the whole badge set with presets looked up by id in static
                // data, then passes the raw event to OnAdminDataInitialized.
                case GuildAdminService.GuildAdmidDataMethod:
                    var e7 = DataContract.Event<GuildAdminInitDataEvent>(photonEvent);
                    _badges.Clear();
                    foreach (var v in e7.AvailableBadgePresetIds.Select(GetBadgePreset))
                    {
                        _badges.Add(v);
                    }
                    if (OnAdminDataInitialized != null) OnAdminDataInitialized(e7);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Indexes the static data's badge presets by id; used as the Select projection for admin
        /// data.
        /// </summary>
        private GuildBadgePresetInfo GetBadgePreset(int presetId)
        {
            return _client.StaticData.GuildBadgePresets[presetId];
        }
    }
}
