/*
 * Tracks tutorial progress as one integer step on a shared instance that is created on first use,
 * and tells subscribers when it changes. NextTutorialStep increments the step through the property
 * setter, so TutorialStepChanged fires first; for the collecting and fighting steps it then raises
 * a matching spawn event so listeners can place coins, crystals, XP or enemies. Steps run from
 * NEEDED (0) to TutorialFinished (24).
 */
using System;
using UnityEngine;



public class TutorialInfo
{
    public event Action TutorialStepChanged;
    public event Action SpawnCoin;
    public event Action SpawnCrystal;
    public event Action SpawnXp;
    public event Action SpawnEnemy;
    public event Action SpawnMultyEnemies;
    /// <summary>
    /// Only filled on the first read of Instance. The class keeps its implicit public constructor,
    /// so other instances can still be made with new.
    /// </summary>
    static TutorialInfo _instance;
    public static TutorialInfo Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TutorialInfo();
            }
            return _instance;
        }
    }


    /// <summary>
    /// At 100, past TutorialFinished, so NextTutorialStep from here reaches 101 and matches no
    /// case.
    /// </summary>
    public const int NOT_NEEDED = 100;
    public const int NEEDED = 0;
    public const int LearnToMove = 1;
    public const int LearnToCollectCoin = 2;
    public const int LearnToCollectCrystal = 3;
    public const int LearnToCollectXP = 4;
    public const int LearnToFight = 5;
    public const int LearnToBlock = 6;
    public const int LearnToMultyFight = 7;
    public const int PressNextBtn = 8;
    public const int SelectHero = 9;
    public const int BackBtnAfterShowHero = 10;
    public const int BattleBtn = 11;
    public const int LaunchBattle = 12;
    public const int PressNextBtnForAbil = 13;
    public const int AbilBtn = 14;
    public const int BuyAbilButton = 15;
    public const int BackBtnForArmor = 16;
    public const int ArmorBtn = 17;
    public const int BuyArmor = 18;
    public const int DeliverArmor = 19;
    public const int FitArmor = 20;
    public const int BackBtnAfterArmor = 21;
    public const int BattleBtnAfterArmor = 22;
    public const int LaunchBattleAfterArmor = 23;
    public const int TutorialFinished = 24;


    private int _curStep;
    public int CurrentTutorialStep
    {
        get
        {
            return _curStep;
        }
        // Raises TutorialStepChanged on every assignment, even when the value is unchanged.
        set
        {
            _curStep = value;

            if (TutorialStepChanged != null)
            {
                TutorialStepChanged();
            }
        }
    }

	public void NextTutorialStep()
    {
        // Goes through the setter. For example, from 1 the step becomes 2, listeners see 2, and
        // then SpawnCoin is raised.
        CurrentTutorialStep++;

        // Steps with no case, such as LearnToBlock (6), raise only TutorialStepChanged.
        switch (CurrentTutorialStep)
        {
            case LearnToCollectCoin:
                if (SpawnCoin != null)
                {
                    SpawnCoin();
                }
                break;

            case LearnToCollectCrystal:
                if (SpawnCrystal != null)
                {
                    SpawnCrystal();
                }
                break;

            case LearnToCollectXP:
                if (SpawnXp != null)
                {
                    SpawnXp();
                }
                break;

            case LearnToFight:
                if (SpawnEnemy != null)
                {
                    SpawnEnemy();
                }
                break;

            case LearnToMultyFight:
                if (SpawnMultyEnemies != null)
                {
                    SpawnMultyEnemies();
                }
                break;

            case TutorialFinished:
                break;
        }
    }
}
