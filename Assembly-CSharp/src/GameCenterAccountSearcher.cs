/*
 * Looks up a server account tied to the signed-in Game Center player. FindAccountWithThisGC clears
 * the previous results and checks that the Game Center ID can be read. It then creates a
 * restoration client and asks the GC manager for a player signature. The signature callback sends
 * that signature to the server and starts a 7-second deadline. Update must be called regularly: it
 * pumps the client's events and reports a network failure once the deadline passes. Success fills
 * Token, Nickname, UserID and Rank, and both outcomes raise OnGCAccFound and then detach from the
 * client.
 */
using System;
using UnityEngine;
using UnityClient.Common;
using QuaneRel.Socials;
using QuaneRel.Common;
using QuaneRel.Client;
using QuaneRel.Operations.Master;

public class GameCenterAccountSearcher : IUpdatable
{
	public Action<bool> OnGCAccChosen;
	/// <summary>
	/// The first argument tells whether an account was found. The second is true only for failures
	/// other than "no matching account", such as not authenticated or timed out.
	/// </summary>
	public Action<bool, bool> OnGCAccFound;

	readonly GCManager _gcManager;
	AuthKeyRestorationClient _executer;

	/// <summary>
	/// The deadline is measured in Time.time seconds, and -1 means no request is pending.
	/// </summary>
	float _execFailureTime = -1;

	public GameCenterAccountSearcher(GCManager gcManager)
	{
		_gcManager = gcManager;
	}

	public byte[] Token
	{
		get;
		private set;
	}

	public string Nickname
	{
		get;
		private set;
	}

	public int Rank
	{
		get;
		private set;
	}

	public int UserID
	{
		get;
		private set;
	}

	public void FindAccountWithThisGC()
	{
		Token = null;
		Nickname = string.Empty;
		Rank = UserID = 0;

		try
		{
			// The value is read only as a check; if reading it throws, the player is treated as
			// not authenticated and no client is created.
			var t = _gcManager.GameCenterID;
		}
		catch
		{
			Ac_OnNoResult(null, AuthKeyRestorationClient.FailureReason.NotAuthenticated);
			return;
		}

		_executer = new AuthKeyRestorationClient(NetworkManager.Instance.Host, "gamecenter, " + SystemInfo.deviceName + ", " + SystemInfo.deviceModel);
		_executer.OnFailed += Ac_OnNoResult;
		_executer.OnSucceded += Ac_OnSucceded;

		_gcManager.OnPlayerSignatureInfoReceived += OnPlayerSignatureInfoReceived;
		_gcManager.RetrievePlayerSignature();
	}

	private void OnPlayerSignatureInfoReceived(GK_PlayerSignatureResult result)
	{
		// The handler unsubscribes first, so each search handles exactly one signature.
		_gcManager.OnPlayerSignatureInfoReceived -= OnPlayerSignatureInfoReceived;

		var args = new GameCenterAuthArgs(_gcManager.GameCenterID,
										  (ulong)result.Timestamp,
										  Application.bundleIdentifier,
										  Convert.ToBase64String(result.Signature),
										  Convert.ToBase64String(result.Salt),
										  result.PublicKeyUrl);

		_executer.InitiateOperationByGameCenter(args);
		// For example, a request sent at time 12.0 gets a deadline of 19.0, and only SwithOffExec
		// clears it earlier.
		_execFailureTime = Time.time + 7;

	}

	#region IUpdatable implementation

	public void Update()
	{
		// The timeout path detaches the client, so a response arriving late is never consumed.
		if (_execFailureTime > 0f && _execFailureTime < Time.time)
		{
			_execFailureTime = -1;
			Ac_OnNoResult(null, AuthKeyRestorationClient.FailureReason.NetworkProblem);
			return;
		}

    	if (_executer != null)
    		_executer.ConsumeEvents();
	}

	#endregion

	void Ac_OnSucceded(AuthKeyRestorationClient sender, RestoreAuthKeyResponse response)
	{
		SimpleLogger.Logger.Log(string.Format("auth = {0:x2}", response.Token));
		Token = response.Token;
		Nickname = response.Info.Nickname;
		UserID = response.Info.Id;
		Rank = response.InfoLevel;

		SimpleLogger.Logger.Log<GameCenterAccountSearcher>("found a user: " + UserID);

		if (OnGCAccFound != null)
		    OnGCAccFound(true, false);

		SwithOffExec();
	}

	void Ac_OnNoResult(AuthKeyRestorationClient sender, AuthKeyRestorationClient.FailureReason failureReason)
	{
		if (failureReason == AuthKeyRestorationClient.FailureReason.RestorationProblem)
		{
			SimpleLogger.Logger.Log<GameCenterAccountSearcher>("user not found");
		}
		else
		{
			SimpleLogger.Logger.Log<GameCenterAccountSearcher>(SimpleLogger.Logger.Level.Error, "failureReason = " + failureReason + " (E1201)");
		}

		if (OnGCAccFound != null)
		    OnGCAccFound(false, failureReason != AuthKeyRestorationClient.FailureReason.RestorationProblem);

		SwithOffExec();
	}

	void SwithOffExec()
	{
		if (_executer != null)
		{
			_executer.OnFailed -= Ac_OnNoResult;
			_executer.OnSucceded -= Ac_OnSucceded;
			_executer = null;
		}

		// With no client attached, the call only clears the deadline.
		_execFailureTime = -1;
	}

	public void ChoseAccount(bool old)
	{
		if (OnGCAccChosen != null)
		    OnGCAccChosen(old);
	}

}
