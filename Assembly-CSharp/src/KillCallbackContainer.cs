/*
 * Fills a kill notification with both players' names, hero portraits and team backgrounds, then
 * fires the animator's "play" trigger.
 */
using UnityClient.Heroes.Models;
using UnityEngine;
using UnityEngine.UI;

public class KillCallbackContainer : MonoBehaviour
{
    public Animator Animator;

    public Text KillerName;
    public Text DeadName;

    public Image KillerHero;
    public Image KillerHeroBack;
    public Image DeadHero;
    public Image DeadHeroBack;

    private Sprite _blueBack;
    private Sprite _redBack;

    private void Awake()
    {
        _blueBack = Resources.Load<Sprite>("callback_kill_blue");
        _redBack = Resources.Load<Sprite>("callback_kill_red");
    }

    public void Load(Hero killer, Hero dead)
    {
        // Team 1 gets the blue background and any other team id gets red.
        KillerHeroBack.sprite = killer.TeamId != 1
            ? _redBack
            : _blueBack;

        DeadHeroBack.sprite = dead.TeamId != 1
            ? _redBack
            : _blueBack;

        KillerName.text = killer.PlayerName;
        DeadName.text = dead.PlayerName;

        // A class id of 3 gives the sprite "hero_id_3" from the "heroes_atlas" sheet.
        KillerHero.sprite = SpriteSheetRepository.Instance.GetSpriteByName("hero_id_" + killer.Info.Character.ClassId, "heroes_atlas");
        DeadHero.sprite = SpriteSheetRepository.Instance.GetSpriteByName("hero_id_" + dead.Info.Character.ClassId, "heroes_atlas");

        Animator.SetTrigger("play");
    }
}
