/*
 * Drives a guild match lobby panel. Start finds labels and player slots by name under the panel
 * and fills five slots per team. It then starts loading LoadingScene asynchronously with
 * activation held back. Update counts a 30-second timer down and releases the scene once the timer
 * passes zero. About once a second, Update also paints a random slot's frame red or green and
 * writes a random percentage as its status.
 */
using System;
using System.Collections;

using QuaneRel.Db.Model.Entities;

using UnityEngine;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

public class GuildUIMatchManager : MonoBehaviour, IDisposable
{
    private Transform team1;
    private Transform team2;
    private UILabel team1Title;
    private UILabel team2Title;
    private UILabel timer;

    private AsyncOperation async;

    private float deltaTime = 0f;
    /// <summary>
    /// Seconds left before the loaded scene may activate; it drops every frame and is not clamped,
    /// so it goes negative.
    /// </summary>
    private float timeToStart = 30f;
    private float timeStub = 1f;

    private void Start()
    {
        CharacterPublicInfoHolder[] data = new CharacterPublicInfoHolder[10];
        for (int i = 0; i < data.Length; i++) 
        {
            data[i] = new CharacterPublicInfoHolder();
            data[i].ClassId = UnityEngine.Random.Range(0, 9);
        }

        var panel = GameObject.Find("Panel - OrdenLobby").transform;
        team1Title = panel.FindChild("Label - team 1 tittle").GetComponent<UILabel>();
        team1Title.text = "team 1";

        team2Title = panel.FindChild("Label - team 2 tittle").GetComponent<UILabel>();
        team2Title.text = "team 2";

        timer = panel.FindChild("Label - battle timer").GetComponent<UILabel>();

        team1 = panel.FindChild("Team1");
        team2 = panel.FindChild("Team2");

        User.PublishedInfo[] team1Data = new User.PublishedInfo[5];
        User.PublishedInfo[] team2Data = new User.PublishedInfo[5];
        for (int i = 0; i < team1Data.Length; i++)
        {
            team1Data[i].Nickname = "stub" + i;
            if (i == 3)
            {
                // Only this entry carries the local player's ID, so SetPlayerData treats slot
                // Player4 of team 1 as the local one and adds ConfirmStartGuildGame there.
                team1Data[i].Id = NetworkManager.Instance.Client.GameService.CurrentGame.LocalPlayer.ID;
            }
            SetPlayerData(team1Data[i], team1, i + 1, Color.red);
        }

        for (int i = 0; i < team2Data.Length; i++) 
        {
            team2Data[i].Nickname = "stub" + i;
            SetPlayerData(team2Data[i], team2, i + 1, Color.red);            
        }

        // StartCoroutine runs LoadLevel up to its first yield immediately, so async is assigned
        // before the first Update can reach StartMatch.
        StartCoroutine(LoadLevel("LoadingScene"));
    }

    private void OnPlayerAdded(ExitGames.Client.Photon.LoadBalancing.Player player)
    {

    }

    private void OnPlayerRemoved(ExitGames.Client.Photon.LoadBalancing.Player player)
    {

    }

    private void SetPlayerData(User.PublishedInfo userData, Transform team, int number, Color color)
    {
        Transform player = team.FindChild("Player" + number);

        var name = player.FindChild("Player name").GetComponent<UILabel>();
        name.text = userData.Nickname;

        var shield = player.FindChild("shields").GetComponent<UISprite>();
        shield.spriteName = "shield_" + userData.Level;

        var shieldLabel = player.FindChild("shields").GetChild(0).GetComponent<UILabel>();
        shieldLabel.text = userData.Level.ToString();

        if (userData.Id == NetworkManager.Instance.Client.GameService.CurrentGame.LocalPlayer.ID)
        {
            var info = player.FindChild("Info").GetComponent<UILabel>();
            info.text = "tap to start";

            var confirm = player.gameObject.AddComponent<ConfirmStartGuildGame>();
        }

        UpdateStatus(team, number, color, "loading");
    }

    private void UpdateStatus(Transform team, int number, Color color, string status)
    {
        Transform player = team.FindChild("Player" + number);

        var charFrame = player.FindChild("char - frame").GetComponent<UISprite>();
        charFrame.color = color;

        var info = player.FindChild("Info").GetComponent<UILabel>();
        info.text = status;
    }

    private void StartMatch()
    {
        // Update calls this every frame once the timer is below zero; repeated calls only set the
        // same flag again.
        async.allowSceneActivation = true;
    }

    private IEnumerator LoadLevel(string level)
    {
        async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(level);
        async.allowSceneActivation = false;
        // While allowSceneActivation is false, Unity keeps isDone false, so this loop waits for
        // StartMatch.
        while (!async.isDone)
        {
            yield return async;
        }
    }

    private void Update()
    {
        timeToStart -= Time.deltaTime;

        // Minutes and zero-padded seconds: 75.4 seconds left shows as 1:15.
        timer.text = string.Format("{0}:{1:D2}", (int)(timeToStart / 60f), (int)(timeToStart % 60f));
        if (timeToStart < 0f)
        {
            StartMatch();
        }

        deltaTime += Time.deltaTime;
        if (deltaTime < timeStub) return;

        Color color;
        // With int arguments the upper bound is excluded, so this draws 0 to 19; the ten odd
        // values pick green.
        if (Random.Range(0, 20) % 2 != 0)
        {
            color = Color.green;
        }
        else
        {
            color = Color.red;
        }

        Transform team;
        if (Random.Range(0, 20) % 2 != 0)
        {
            team = team2;
        }
        else
        {
            team = team1;
        }

        // Draws 1 to 5, matching slots Player1 to Player5.
        var playerNumber = Random.Range(1, 6);

        UpdateStatus(team, playerNumber, color, Random.Range(0, 100) + "%");

        // The accumulator is reset rather than reduced by timeStub, so time beyond one second is
        // dropped.
        deltaTime = 0f;
    }

    public void Dispose()
    {

    }
}
