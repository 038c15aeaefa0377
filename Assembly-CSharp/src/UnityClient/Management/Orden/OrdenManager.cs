/*
 * Manages the player's guild (orden) screen on the client. It subscribes to guild service events,
 * and each event or successful request funnels into Configure, which opens either the create
 * window or the profile window and prepares the member clusters. Create, edit, invite, join and
 * leave requests go through the network client's guild service, and their replies are handled in
 * callbacks attached to OnReceived. Initialize must run before events can reach the handlers, and
 * Dispose removes the same handlers. The Obsolete attribute with error set to true makes any
 * reference to this class fail to compile.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuaneRel.Client;
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.Operations.Master;
using Ninject;
using SimpleLogger;
using UnityClient.Management.Orden.MemberCluster;
using UnityClient.UI.Orden;
using UnityClient.UI.Popups;

namespace UnityClient.Management.Orden
{
	[Obsolete("This class is obsolete. Use EditOrdenContext instead.", true)]
    public class OrdenManager: 
		IInitializable,
        IConfigurable,
        IDisposable
    {
        /// <summary>
        /// Number of member clusters ConfigureClusters builds, one per member slot, with indexes 0
        /// to 4.
        /// </summary>
        public const int MaxMembers = 5;

        private readonly QuaneRelClient _client;
        private readonly IKernel _kernel;
        /// <summary>
        /// Filled by the first ConfigureClusters call and reused afterwards; Clusters exposes this
        /// same list.
        /// </summary>
        private readonly List<Cluster> _clusters = new List<Cluster>();

        public OrdenManager(INetworkManager networkManager, IKernel kernel)
        {
            _client = networkManager.Client;
            _kernel = kernel;
        }

        /// <summary>
        /// Set by Ninject after construction, so it must be assigned before any guild event or
        /// reply callback runs; the private getter keeps reads inside this class.
        /// </summary>
        [Inject]
        public IPopupHandler PopupHandler { private get; set; }
        [Inject]
        public IOrdenWindowsHandler OrdenWindowsHandler { private get; set; }

        [Inject]
        public Finder Finder { private get; set; }

        #region Initialize

        /// <summary>
        /// Handlers are subscribed as method groups, and Dispose must remove each one with the same
        /// method so the guild service no longer holds this instance.
        /// </summary>
        public void Initialize()
        {
            _client.MasterService.GuildService.OnLeavedGuild +=
                guild_OnLeavedGuild;

            _client.MasterService.GuildService.OnEnteredGuild +=
                guild_OnEnteredGuild;

            // UpdateGuild is overloaded for guild info and user info; the compiler binds the
            // overload whose parameter matches each event's delegate type.
            _client.MasterService.GuildService.OnJoinRequestAccepted +=
                UpdateGuild;

            _client.MasterService.GuildService.OnKickedFromGuild +=
                UpdateGuild;

            _client.MasterService.GuildService.Admin.OnJoinRequested +=
                admin_OnJoinRequested;

            _client.MasterService.GuildService.Admin.OnInviteAccepted +=
                UpdateGuild;

            _client.MasterService.GuildService.Admin.OnJoinRequestAccepted +=
                UpdateGuild;
        }

        private void UpdateGuild(PublishedInfo info)
        {
            Logger.Log("Update guild using info");
            Configure();
        }

        private void UpdateGuild(QuaneRel.Db.Model.Entities.User.PublishedInfo info)
        {
            Logger.Log("Finder order not founded");
            Configure();
        }
        
        private void guild_OnLeavedGuild(PublishedInfo info)
        {
            Logger.Log("Finder order not founded");
            Configure();
        }

        private void guild_OnEnteredGuild(PublishedInfo info)
        {
            Logger.Log("Finder order not founded");
            Configure();
        }

        private void admin_OnJoinRequested(QuaneRel.Db.Model.Entities.User.PublishedInfo userInfo)
        {
            // The requesting user's nickname is the popup's only argument.
            PopupHandler.ShowPopupByName("Popup - accept user", 
                new object[]{userInfo.Nickname});
        }

        #endregion

        #region Targeting

        /// <summary>
        /// InOrden is read from the guild service on each call, so the chosen window follows the
        /// service's current state rather than anything cached here.
        /// </summary>
        public void Configure()
        {
            if (!InOrden)
            {
                OrdenWindowsHandler.ShowWindowByName("Panel - Create orden");
            }
            else
            {
                OrdenWindowsHandler.ShowWindowByName("Panel - My orden profile");
                ConfigureClusters();
            }
        }

        private void ConfigureClusters()
        {
			// With an empty list, five clusters are resolved from the kernel with memberIndex 0 to
			// 4 passed to their constructors, and each is configured as it is added; once exactly
			// five exist, they are only reconfigured.
			if (_clusters.Count != MaxMembers)
			{
                Console.WriteLine("Clusters exist");
                for(int  i = 0; i < MaxMembers; i++)
				{
					var cluster = _kernel.Get<Cluster>(new Ninject.Parameters.ConstructorArgument("memberIndex", i));
                    cluster.Configure();
                    _clusters.Add(cluster);
				}
			}	
			else
			{
				foreach(var cluster in _clusters)
				{
					cluster.Configure();
				}
			} 
        }
        #endregion

        #region Calling methods

        public void TryCreate(string name, JoinStatus joinStatus, string flag = "", string image = "")
		{
            // Local check before any request: more than three characters and only ASCII letters,
            // digits and underscore, so "ab_1" passes while "abc" or "my orden" fail; a null name
            // throws at Length.
            if(name.Length > 3 && Regex.IsMatch(name, "^[a-zA-Z0-9_]+$"))
            {
				// The second CreateOrAlter argument is always an empty string here; on server
				// success Configure switches to the profile window.
				_client.MasterService.GuildService.Admin.CreateOrAlter(flag, string.Empty, image, joinStatus, name).OnReceived += 
					delegate(QuaneRel.IOperationResult<GuildCreateOrAlterResponse> result)
				{
					if(!result.Result.Success)
					{
						PopupHandler.ShowPopupByName("Popup - cannot create name", new object[]{ name });
					}
					else 
					{
						Console.WriteLine("Success create or alter");
						Configure();
					}
				};
            }
            else 
            {
                Console.WriteLine("Faild create or alter");
                // The local rejection adds a second popup argument, unlike the server-failure
                // popup, which passes only the name.
                PopupHandler.ShowPopupByName("Popup - cannot create name", new object[]{ name, "Wrong symbols" });
            }
        
		}

		public void EditOrden(JoinStatus joinStatus, string flag = "", string image = "")
		{
            // Reuses the current guild name so only the flag, image and join status change.
            string name = _client.MasterService.GuildService.Guild.Name;
		    _client.MasterService.GuildService.Admin.CreateOrAlter(flag, string.Empty, image, joinStatus, name).OnReceived +=
				delegate(QuaneRel.IOperationResult<GuildCreateOrAlterResponse> res)
				{
                    if (!res.Result.Success)
					{
						Logger.Log(Logger.Level.Warning, "Couldn't alter guild");
                    }

					// Runs whether or not the alter succeeded, passing the guild from the
					// response.
					OrdenWindowsHandler.ShowWindowByName("Panel - My orden profile", new object[]{ res.Result.Guild });
				};
		}

        public void SearchOrden(string name)
        {
            Finder.FindOrden(name);
        }

        public void InviteUser(string nickname)
		{
            _client.MasterService.GuildService.Admin.InviteOrAcceptJoin(nickname).OnReceived +=
                result =>
                {
                        // A missing Result counts as failure.
                        if(result.Result != null && result.Result.Success)
                    {
                        Logger.Log("User " + nickname + " invited");
                        return;
                    }
                    
                    Logger.Log("User " + nickname + " faild to invite");
                };
        }

		public void AcceptJoinUser(string nickname)
		{
            // Sends the same request as InviteUser; the only difference is that success also calls
            // Configure so the window is refreshed.
            _client.MasterService.GuildService.Admin.InviteOrAcceptJoin(nickname).OnReceived +=
                (result) =>
                {
                        if(result.Result != null && result.Result.Success)
                    {
                        Logger.Log("User " + nickname + " invitation been accepted");
                        Configure();
                        return;
                    }

                    Logger.Log("User " + nickname + " invitation not been accepted");
                };
		}

        public void JoinToOrden(string name)
        {
            _client.MasterService.GuildService.Join(name).OnReceived +=
                delegate(QuaneRel.IOperationResult<GuildJoinResponse> result)
                {
                    // Success is judged by HasResult alone, not by any flag inside the response.
                    if (result.HasResult)
                    {
                        Logger.Log("Joined to an orden " + name);
                        Configure();
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Warning, "Cannot join to an orden " + name);
                    }
                };
        }

		public void CancelJoinUser(int userId)
		{
			Logger.Log("Cancel joining user " + userId + "to guild");
			// Sent without waiting for a reply, so no outcome is logged or shown.
			_client.MasterService.GuildService.Admin.RejectUser(userId);
		}

		public void LeaveOrden()
		{
            _client.MasterService.GuildService.Leave().OnReceived +=
                delegate(QuaneRel.IOperationResult<bool> result)
                    {
                    if (result.Result)
                    {
                        // The leave popup is closed only when the server confirms; on failure it
                        // is left as it is.
                        PopupHandler.ClosePopupByName("Popup - Leave orden");
                        Logger.Log("User leaved orden");
                        Configure();
                    }
                        else
                    {
                            Logger.Log(Logger.Level.Warning, "Cannot leave orden");
                    }
                    };
		}
#endregion

		/// <summary>
		/// Returns the internal list itself, not a copy.
		/// </summary>
		public List<Cluster> Clusters { get { return _clusters; } }

        public bool InOrden { get { return _client.MasterService.GuildService.InGuild; } }

        public bool IsAdmin { get { return _client.MasterService.GuildService.Admin.IsAdmin; } }

        public QuaneRel.Db.Model.Entities.Guild.PublishedInfo Orden { get { return _client.MasterService.GuildService.Guild; } }

        /// <summary>
        /// Removes the handlers added in Initialize.
        /// </summary>
        public void Dispose()
        {
            _client.MasterService.GuildService.OnLeavedGuild -=
                guild_OnLeavedGuild;

            _client.MasterService.GuildService.OnEnteredGuild -=
                guild_OnEnteredGuild;

            _client.MasterService.GuildService.OnJoinRequestAccepted -=
                UpdateGuild;

            _client.MasterService.GuildService.OnKickedFromGuild -=
                UpdateGuild;

            _client.MasterService.GuildService.Admin.OnJoinRequested -=
                admin_OnJoinRequested;

            _client.MasterService.GuildService.Admin.OnInviteAccepted -=
                UpdateGuild;

            _client.MasterService.GuildService.Admin.OnJoinRequestAccepted -=
                UpdateGuild;
        }
    }
}
