/*
 * Sets a random Hp from 0 to 999 on a Hero that nothing else uses. The check reads the counter
 * before incrementing it, so this happens every 102 frames.
 */
using UnityClient.Heroes.Models;
using UnityEngine;

public class TestPlayerInfo : MonoBehaviour
{
    private Hero _hero = new Hero(2, 2);
    private float t;

    void Update()
    {
        if (t++ > 100) {
            var newHP = Random.Range(0, 1000);
            _hero.Hp.Value = newHP;

            t = 0;
        }
    }
}
