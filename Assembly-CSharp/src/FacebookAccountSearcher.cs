/*
 * Looks up an existing game account linked to the signed-in Facebook user and reports the outcome
 * through OnFBAccFound. FindAccountWithThisFB resets the result fields, starts an
 * AuthKeyRestorationClient request and sets a seven-second timeout. Update must then be called
 * regularly, because it both fires the timeout and pumps the client's events, which raise the
 * success or failure handler. Either handler unsubscribes and drops the client, so a response that
 * arrives after the timeout is not delivered.
 */
using QuaneRel.Client;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;
using QuaneRel.Socials;
using UnityClient.Common;
using UnityEngine;

using SimpleLogger;
using Logger = SimpleLogger.Logger;

public class FacebookAccountSearcher:IUpdatable {
	public System.Action<bool> OnFBAccChosen;
	public System.Action<bool, bool> OnFBAccFound;

	private readonly FacebookService _facebookService;
    private AuthKeyRestorationClient _executer;
    /// <summary>
    /// -1 means no request is pending; any other value is the Time.time at which the request counts
    /// as failed.
    /// </summary>
    private float _execFailureTime = -1;

    public FacebookAccountSearcher(FacebookService facebookService)
    {
        _facebookService = facebookService;
    }

    public byte[] Token { get; private set; }
    public string Nickname { get; private set; }
    public int BattleRating { get; private set; }
    public int UserID { get; private set; }

    public void FindAccountWithThisFB()
    {
        Token = null;
        Nickname = string.Empty;
        UserID = BattleRating = 0;

        long id;

        try
        {
            // Any exception while reading the id is reported as InvalidFacebookId, and no request
            // is sent.
            id = _facebookService.UserId.Value;
        }
        catch
        {
            Ac_OnNoResult(null, AuthKeyRestorationClient.FailureReason.InvalidFacebookId);
            return;
        }

        _executer = new AuthKeyRestorationClient(NetworkManager.Instance.Host, "facebook, " + SystemInfo.deviceName + ", " +
            SystemInfo.deviceModel);
        _executer.OnFailed += Ac_OnNoResult;
        _executer.OnSucceded += Ac_OnSucceded;
        _executer.InitiateOperationByFacebook(id, _facebookService.AccessToken);
        _execFailureTime = Time.time + 7;
    }

    public void Update()
    {
        if (_execFailureTime > 0 && _execFailureTime < Time.time)
        {
            _execFailureTime = -1;
            Ac_OnNoResult(null, AuthKeyRestorationClient.FailureReason.NetworkProblem);
            return;
        }

        if (_executer != null)
            _executer.ConsumeEvents();
    }

    private void Ac_OnSucceded(AuthKeyRestorationClient sender, RestoreAuthKeyResponse response)
    {
        Token = response.Token;
        Nickname = response.Info.Nickname;
        UserID = response.Info.Id;
        BattleRating = response.Info.Rating;

        Logger.Log<FacebookAccountSearcher>("found a user: " + UserID);

        if (OnFBAccFound != null)
            OnFBAccFound(true, false);

        SwithOffExec();
    }

    private void Ac_OnNoResult(AuthKeyRestorationClient sender, AuthKeyRestorationClient.FailureReason failureReason)
    {
        if (failureReason == AuthKeyRestorationClient.FailureReason.RestorationProblem)
            Logger.Log<FacebookAccountSearcher>("user not found");
        else
            Logger.Log<FacebookAccountSearcher>(Logger.Level.Error, "failureReason = " + failureReason + " (E1201)");

        if (OnFBAccFound != null)
            OnFBAccFound(false, failureReason != AuthKeyRestorationClient.FailureReason.RestorationProblem);

        SwithOffExec();
    }

    private void SwithOffExec()
    {
        if (_executer != null)
        {
            _executer.OnFailed -= Ac_OnNoResult;
            _executer.OnSucceded -= Ac_OnSucceded;
            _executer = null;
        }

        _execFailureTime = -1;
    }

    /// <summary>
    /// Only forwards the choice to OnFBAccChosen; the searcher itself does nothing with it.
    /// </summary>
    public void ChoseAccount(bool old)
    {
        if (OnFBAccChosen != null)
            OnFBAccChosen(old);
    }
}
