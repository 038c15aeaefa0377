/*
 * Mirrors the Facebook login state into the chat context, where being logged in also sets
 * Accepted. Configure copies the current state and subscribes to login and logout events; Destroy
 * removes them and needs Configure to have run first.
 */
using QuaneRel.Socials;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;

public class FacebookChatHandler : IDestoyable
{
    private readonly INetworkManager _networkManager;
    private ChatContext _chatContext;
    private FacebookService _facebookService;

    public FacebookChatHandler(INetworkManager networkManager)
    {
        _networkManager = networkManager;
    }

    public void Configure(ChatContext chatContext, FacebookService facebookService)
    {
        _chatContext = chatContext;
        _facebookService = facebookService;
        _chatContext.FBLoggedIn = _facebookService.IsLoggedIn;
        _chatContext.Accepted = _chatContext.FBLoggedIn;
        _facebookService.OnLoginFinished += OnFBLogin;
        _facebookService.OnLogoutFinished += OnFBLogout;
    }

    private void OnFBLogin(bool fbin)
    {
        // A failed login leaves both flags as they were.
        if (!fbin)
        {
            return;
        }

        _chatContext.FBLoggedIn = true;
        _chatContext.Accepted = true;
    }

    private void OnFBLogout()
    {
        _chatContext.Accepted = _chatContext.FBLoggedIn = false;
    }

    public void AcceptTerms()
    {
        // Stores acceptance in player prefs and saves at once; this class does not read the key
        // back.
        PlayerPrefs.SetInt("fb_ea_terms_accepted", 1);
        PlayerPrefs.Save();
        _chatContext.Accepted = true;
    }

    public void Destroy()
    {
        _facebookService.OnLoginFinished -= OnFBLogin;
        _facebookService.OnLogoutFinished -= OnFBLogout;
    }
}
