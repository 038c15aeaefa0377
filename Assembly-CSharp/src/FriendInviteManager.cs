/*
 * Wraps the friend service's invite, cancel, unfriend, accept, reject, block and unblock requests.
 * Each request attaches a response handler that logs the outcome and, on success, emits on a
 * matching subject; a popup and a caller callback follow where the method supports them. Configure
 * must run before subscribers see aggregated changes: it forwards four server-pushed friend
 * service events and four local subjects into FriendListUpdated, and two local subjects into
 * BlackListUpdated. CancelRequest and Unfriend only open a confirm dialog and stash the target in
 * _transactUser, which the confirm handler reads later. Dispose clears the local subscriptions and
 * detaches the server event handlers.
 */
using QuaneRel.Client.Friends;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Shared;
using Ninject;
using SimpleLogger;
using System;
using UniRx;
using UnityClient;

public class FriendInviteManager : IDisposable
{
    /// <summary>
    /// Shared popup reused for every message here; each Show is preceded by Init, which sets the
    /// confirm handler (or null for a plain notice) and the button color.
    /// </summary>
    [Inject] public DialogPopup DialogPopup { get; set; }
    /// <summary>
    /// Emits the affected user once Configure has wired its sources: server pushes for accepted,
    /// declined and received invites and for being unfriended, plus the local RequestSent,
    /// RequestCancelled, YouUnfriendedUser and YouAcceptedRequest subjects. Nothing reaches it
    /// before Configure runs.
    /// </summary>
    public readonly ISubject<User.PublishedInfo> FriendListUpdated = new Subject<User.PublishedInfo>();
    /// <summary>
    /// Fed only by YouBannedUser and YouUnblockedUser through Configure.
    /// </summary>
    public readonly ISubject<User.PublishedInfo> BlackListUpdated = new Subject<User.PublishedInfo>();

    /// <summary>
    /// The per-operation subjects fire only in the success branch of the matching response handler.
    /// They fire before the popup is shown and before any callback runs.
    /// </summary>
    public readonly ISubject<User.PublishedInfo> RequestCancelled = new Subject<User.PublishedInfo>();
    public readonly ISubject<User.PublishedInfo> RequestSent = new Subject<User.PublishedInfo>();
    public readonly ISubject<User.PublishedInfo> YouUnfriendedUser = new Subject<User.PublishedInfo>();
    public readonly ISubject<User.PublishedInfo> YouAcceptedRequest = new Subject<User.PublishedInfo>();
    public readonly ISubject<User.PublishedInfo> YouBannedUser = new Subject<User.PublishedInfo>();
    public readonly ISubject<User.PublishedInfo> YouUnblockedUser = new Subject<User.PublishedInfo>();
    public readonly ISubject<User.PublishedInfo> YouRejectedRequest = new Subject<User.PublishedInfo>();

    /// <summary>
    /// Holds the six subject subscriptions made in Configure so that Dispose can release them
    /// together.
    /// </summary>
    private readonly CompositeDisposable _disposables = new CompositeDisposable();

    /// <summary>
    /// Holds only the target of the most recent CancelRequest or Unfriend. The confirm handlers
    /// read this field when they run, not when the dialog opened; their network responses use the
    /// value read at confirm time.
    /// </summary>
    private User.PublishedInfo _transactUser;

    private readonly INetworkManager _networkManager;
    private readonly Analytics.AnalyticsManager _analytics;

    /// <summary>
    /// Only stores dependencies and subscribes to nothing. DialogPopup is filled by Ninject
    /// property injection after the constructor returns, so it cannot be used here.
    /// </summary>
    public FriendInviteManager(INetworkManager networkManager,
        Analytics.AnalyticsManager analytics)
    {
        _networkManager = networkManager;
        _analytics = analytics;
    }

    /// <summary>
    /// Each method group picks a __FriendListUpdated overload by delegate type: service events bind
    /// to a two-argument overload, and subjects bind to the one-argument overload.
    /// </summary>
    public void Configure()
    {
        _networkManager.Client.MasterService.FriendService.UserAcceptedMyInvite += __FriendListUpdated;
        _networkManager.Client.MasterService.FriendService.UserDeclinedMyInvite += __FriendListUpdated;
        _networkManager.Client.MasterService.FriendService.UserInvitedMe += __FriendListUpdated;
        _networkManager.Client.MasterService.FriendService.UserUnfriendedMe += __FriendListUpdated;

        RequestSent.Subscribe(__FriendListUpdated).AddTo(_disposables);
        RequestCancelled.Subscribe(__FriendListUpdated).AddTo(_disposables);
        YouUnfriendedUser.Subscribe(__FriendListUpdated).AddTo(_disposables);
        YouAcceptedRequest.Subscribe(__FriendListUpdated).AddTo(_disposables);

        YouBannedUser.Subscribe(__BlackListUpdated).AddTo(_disposables);
        YouUnblockedUser.Subscribe(__BlackListUpdated).AddTo(_disposables);
    }

    /// <summary>
    /// The analytics event is recorded before the request is sent, so it counts attempts whether or
    /// not the server accepts the invite.
    /// </summary>
    public void FriendRequest(User.PublishedInfo user)
    {
        Logger.Log<FriendInviteManager>("send a friend requst " + user.Id);

        _analytics.SocialEvent.FriendAdd(Analytics.Events.FriendsAddSource.Search);

        _networkManager.Client.MasterService.FriendService.SendInvite(user.Id).OnReceived += res =>
        {
            // Success needs both a present result and a true value; a response with no result, or
            // with false, takes the error branch.
            if (res.HasResult && res.Result)
            {
                Logger.Log<FriendInviteManager>("friend requst is sent to user " + user.Id);
                // Through Configure's forwarding, this also emits on FriendListUpdated.
                RequestSent.OnNext(user);

                DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
                DialogPopup.Show(
                    Language.Get("SUCCESS", "localization"),
                    string.Format("Your friend request has been sent to <color=lime>{0}</color>", user.Nickname));
            }
            else
            {
                Logger.Log<FriendInviteManager>("friend requst failed: " + user.Id);

                DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
                DialogPopup.Show(
                    Language.Get("ERROR", "localization"),
                    string.Format("Sorry! A friend request was unable to sent.\nPlease ensure if <color=lime>{0}</color> has not blocked you, and then try again later.",
                    user.Nickname));
            }
        };
    }

    /// <summary>
    /// Sends nothing by itself; the cancel request goes out only if the user confirms, through
    /// CancelRequestConfirmed.
    /// </summary>
    public void CancelRequest(User.PublishedInfo user)
    {
        // Must be set before the dialog can be confirmed, because the confirm handler reads the
        // field rather than a captured argument.
        _transactUser = user;
        DialogPopup.Init(
            CancelRequestConfirmed,
            null,
            DialogPopup.ButtonColor.GREEN);
        DialogPopup.Show(
            "Cancel an invitation?",
            string.Format("You have already sent a friend request to <color=lime>{0}</color>. Would you like to cancel it?",
                user.Nickname),
            false);
    }

    /// <summary>
    /// Same confirm flow as CancelRequest, with a red button and the BTN_UNFRIEND and BTN_CANCEL
    /// label keys.
    /// </summary>
    public void Unfriend(User.PublishedInfo user)
    {
        _transactUser = user;
        DialogPopup.Init(
            UnfriendConfirmed,
            null,
            DialogPopup.ButtonColor.RED);
        DialogPopup.Show(
            "Unfriend?",
            string.Format("<color=lime>{0}</color> is your friend. Would you like to unfriend him?",
                _transactUser.Nickname),
            false,
            "BTN_UNFRIEND",
            "BTN_CANCEL");
    }

    /// <summary>
    /// Returns true as soon as the request is sent; the network outcome arrives later in the
    /// response handler and does not affect this return value.
    /// </summary>
    private bool CancelRequestConfirmed()
    {
        Logger.Log<FriendInviteManager>("query to cancel request to user " + _transactUser.Id);

        // Copying into a local pins the user for this response. Example: confirm cancel for A,
        // then open Unfriend for B before A's response arrives; the handler still logs and emits
        // A.
        var user = _transactUser;
        _networkManager.Client.MasterService.FriendService.CancelInvite(user.Id).OnReceived += result =>
        {
            if (result.HasResult && result.Result)
            {
                Logger.Log<FriendInviteManager>("friend request is cancelled for user " + user.Id);
                RequestCancelled.OnNext(user);

                // Re-initialising with a null handler turns the shared popup into a plain notice,
                // replacing the confirm handler set earlier.
                DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
                DialogPopup.Show(
                    Language.Get("SUCCESS", "localization"),
                    string.Format("Your friend request to <color=lime>{0}</color> has been cancelled.",
                        user.Nickname));
            }
            else
            {
                Logger.Log<FriendInviteManager>(Logger.Level.Error, "failed to cancel friend request for user " + user.Id);

                DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
                DialogPopup.Show(
                    Language.Get("ERROR", "localization"),
                    "Sorry! It's failed to cancel your friend request to this user");
            }
        };

        return true;
    }

    /// <summary>
    /// Mirrors CancelRequestConfirmed: it returns true immediately and reports the result later
    /// through YouUnfriendedUser and a popup.
    /// </summary>
    private bool UnfriendConfirmed()
    {
        Logger.Log<FriendInviteManager>("query to unfriend user " + _transactUser.Id);

        // The local copy keeps this response tied to the confirmed user even if _transactUser is
        // overwritten before the server replies.
        var user = _transactUser;
        _networkManager.Client.MasterService.FriendService.Unfriend(user.Id).OnReceived += result =>
        {
            if (result.HasResult && result.Result)
            {
                Logger.Log<FriendInviteManager>("user " + user.Id + " is unfriended");
                YouUnfriendedUser.OnNext(user);

                DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
                DialogPopup.Show(
                    Language.Get("SUCCESS", "localization"),
                    string.Format("You have successfully unfriended <color=lime>{0}</color>.",
                        user.Nickname));
            }
            else
            {
                Logger.Log<FriendInviteManager>(Logger.Level.Error, "failed to unfriend user " + user.Id);

                DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
                DialogPopup.Show(
                    Language.Get("ERROR", "localization"),
                    "Sorry! It's failed to unfriend this user");
            }
        };

        return true;
    }

    /// <summary>
    /// No confirm dialog is shown. When showUI is false, only the popups are skipped; logging,
    /// analytics on success, the subject and the callback still run.
    /// </summary>
    public void AcceptRequest(User.PublishedInfo user, bool showUI, FriendOperationDelegate callback = null)
    {
        _networkManager.Client.MasterService.FriendService.AcceptInvite(user.Id).OnReceived += result =>
        {
            if (result.HasResult && result.Result)
            {
                Logger.Log<FriendInviteManager>("accepted user " + user.Id + " friend request");
                _analytics.SocialEvent.FriendResponse(Analytics.Events.InvitationResponse.Accepted);
                YouAcceptedRequest.OnNext(user);

                if (showUI)
                {
                    DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
                    DialogPopup.Show(
                        Language.Get("SUCCESS", "localization"),
                        string.Format("Cool! You and <color=lime>{0}</color> are friends now.", user.Nickname));
                }

                // The callback runs after YouAcceptedRequest has emitted, so subscribers have
                // already seen the change when the caller is told true.
                if (callback != null) callback(true);
            }
            else
            {
                Logger.Log<FriendInviteManager>(Logger.Level.Error, "failed to accept friend request " + user.Id);

                if (showUI)
                {
                    DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
                    DialogPopup.Show(
                        Language.Get("ERROR", "localization"),
                        "Sorry! It's failed to accept a friend request from this user.");
                }

                if (callback != null) callback(false);
            }
        };
    }

    /// <summary>
    /// Calls BanInviter. On success it emits YouBannedUser, which Configure forwards to
    /// BlackListUpdated; FriendListUpdated is not emitted from here.
    /// </summary>
    public void Block(User.PublishedInfo user, bool showUI, FriendOperationDelegate callback = null)
    {
        _networkManager.Client.MasterService.FriendService.BanInviter(user.Id).OnReceived += result =>
        {
            if (result.HasResult && result.Result)
            {
                Logger.Log<FriendInviteManager>("user " + user.Id + " is blocked");
                _analytics.SocialEvent.FriendResponse(Analytics.Events.InvitationResponse.Block);
                YouBannedUser.OnNext(user);

                if (showUI)
                {
                    DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
                    DialogPopup.Show(
                        Language.Get("SUCCESS", "localization"),
                        string.Format("Done. Player <color=lime>{0}</color> is put into your black list and can't come in contact with you.", user.Nickname));
                }

                // Called with true only after the ban succeeded and any popup was shown; the
                // failure branch calls it with false.
                if (callback != null) callback(true);
            }
            else
            {
                Logger.Log<FriendInviteManager>(Logger.Level.Error, "failed to block user " + user.Id);

                if (showUI)
                {
                    DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
                    DialogPopup.Show(
                        Language.Get("ERROR", "localization"),
                        "Sorry! It's failed to block this user.");
                }

                if (callback != null) callback(false);
            }
        };
    }

    /// <summary>
    /// Unlike Block and Accept, records no analytics event. On success it reaches BlackListUpdated
    /// through YouUnblockedUser.
    /// </summary>
    public void Unblock(User.PublishedInfo user, bool showUI, FriendOperationDelegate callback = null)
    {
        _networkManager.Client.MasterService.FriendService.UnbanInviter(user.Id).OnReceived += result =>
        {
            if (result.HasResult && result.Result)
            {
                Logger.Log<FriendInviteManager>("user " + user.Id + " was unblocked");
                YouUnblockedUser.OnNext(user);

                if (showUI)
                {
                    DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
                    DialogPopup.Show(
                        Language.Get("SUCCESS", "localization"),
                        string.Format("Perfect! Player <color=lime>{0}</color> is allowed to reach you.", user.Nickname));
                }

                if (callback != null) callback(true);
            }
            else
            {
                Logger.Log<FriendInviteManager>(Logger.Level.Error, "failed to unblock user " + user.Id);

                if (showUI)
                {
                    DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
                    DialogPopup.Show(
                        Language.Get("ERROR", "localization"),
                        "Sorry! It's failed to unblock this user.");
                }

                if (callback != null) callback(false);
            }
        };
    }

    /// <summary>
    /// Calls DeclineInvite. Configure subscribes nothing to YouRejectedRequest, so a rejection
    /// reaches only direct subscribers of that subject and not FriendListUpdated.
    /// </summary>
    public void RejectRequest(User.PublishedInfo user, bool showUI, FriendOperationDelegate callback = null)
    {
        _networkManager.Client.MasterService.FriendService.DeclineInvite(user.Id).OnReceived += result =>
        {
            if (result.HasResult && result.Result)
            {
                Logger.Log<FriendInviteManager>("user " + user.Id + " friend request is rejected");
                _analytics.SocialEvent.FriendResponse(Analytics.Events.InvitationResponse.Rejected);
                YouRejectedRequest.OnNext(user);

                if (showUI)
                {
                    DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
                    DialogPopup.Show(
                        Language.Get("SUCCESS", "localization"),
                        string.Format("<color=lime>{0}</color>'s friend request is succesfully rejected", user.Nickname));
                }

                if (callback != null) callback(true);
            }
            else
            {
                Logger.Log<FriendInviteManager>(Logger.Level.Error, "failed to reject friend request of user " + user.Id);

                if (showUI)
                {
                    DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
                    DialogPopup.Show(
                        Language.Get("ERROR", "localization"),
                        "Sorry! It's failed to reject a friend request from this user.");
                }

                if (callback != null) callback(false);
            }
        };
    }

    /// <summary>
    /// Unwraps the user from FriendInfoValue for service events that carry that argument type.
    /// </summary>
    private void __FriendListUpdated(object sender, FriendInfoValue args)
    {
        FriendListUpdated.OnNext(args.User);
    }

    /// <summary>
    /// Handles service events whose argument is the user itself.
    /// </summary>
    private void __FriendListUpdated(object sender, User.PublishedInfo args)
    {
        FriendListUpdated.OnNext(args);
    }

    /// <summary>
    /// Subject-subscription form, with no sender argument.
    /// </summary>
    private void __FriendListUpdated(User.PublishedInfo args)
    {
        FriendListUpdated.OnNext(args);
    }

    /// <summary>
    /// Forwards YouBannedUser and YouUnblockedUser into BlackListUpdated.
    /// </summary>
    private void __BlackListUpdated(User.PublishedInfo args)
    {
        BlackListUpdated.OnNext(args);
    }

    /// <summary>
    /// Clear disposes Configure's subscriptions. The public subjects are not completed, so outside
    /// subscribers receive no OnCompleted.
    /// </summary>
    public void Dispose()
    {
        _disposables.Clear();

        // Removal uses the same method groups as Configure, so the same overloads resolve and the
        // handlers added there are detached.
        _networkManager.Client.MasterService.FriendService.UserAcceptedMyInvite -= __FriendListUpdated;
        _networkManager.Client.MasterService.FriendService.UserDeclinedMyInvite -= __FriendListUpdated;
        _networkManager.Client.MasterService.FriendService.UserInvitedMe -= __FriendListUpdated;
        _networkManager.Client.MasterService.FriendService.UserUnfriendedMe -= __FriendListUpdated;
    }

    /// <summary>
    /// Receives true from the success branch and false from the failure branch, invoked inside the
    /// network response handler.
    /// </summary>
    public delegate void FriendOperationDelegate(bool result);
}
