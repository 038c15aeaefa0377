/*
 * Holds the identifiers of menu and UI sounds, plus a table from the enum's type name to its
 * member names, with an empty "Select type..." entry first.
 */
using System.Collections.Generic;

[System.Serializable]
public class MenuSound
{
    public static readonly Dictionary<string, List<string>> clipNamesByType;

    static MenuSound()
    {
        clipNamesByType = new Dictionary<string, List<string>>();
        clipNamesByType.Add("Select type...", new List<string>());
        // The list is built from Enum.GetNames when the class is first used, so a member added to
        // UI appears here automatically.
        clipNamesByType.Add(typeof(UI).Name, new List<string>(System.Enum.GetNames(typeof(UI))));
		

	}


	/// <summary>
	/// Identifiers UI sounds
	/// </summary>
	public enum UI
	{
		/// <summary>
		/// Each member's name is the key CustomAudioSource uses to find clips in a Repository, so
		/// renaming a member breaks the match with clips stored under the old name.
		/// </summary>
		BigMenuSlide,
		Click,
		ClickFight,
		HorizontalSlide,
		MenuSlide,
		MoveSliderLoop,
		VerticalSlide,
		BackClick,

        Promoted,
        Demoted,

        LeagueFinishedClan,
        LeagueFinished,
        LeagueWinner,

        ChallAppear,
        ChallActive,
        ChallCollect,
        ChallCompleted,
        ChallProgressLoop,

        BonusCoin,
        BonusStar,
        BonusGem,
        BonusGemsDrop,
        BonusGemsCollect,
        BonusCoinsDrop,
        BonusCoinsCollect,


        BuyUnit,
        BuyCoins,
        BuyGems,
        BuyForCoins,
        BuyForGems,
        Hint,
        LevelUp,
        UpgradeSpec,
        MatchScoreContinueButtonsShow, //When match Score panel is finally visible with all medals

        InsertAbilitySlot, //when user clicks on an empty slot
        EnergyRefill,
        EnergyRingPopUp, //when popup appears and energy ring starting to fill
        UnlockAbilitySlot,
        OutAbilitySlot,
        ChangeChar,
        UnlockHero,
        HeroBodyPartTab,
        ClothUpgrade,
        InstantDelivery,
        ShopPanelOpen,
        ChatPanelOpen,
        ChatMessage,
        ProfilePanelOpen,
        LeagueCategoriesPopUp,
        UpgradeSpecCompletedVFX,

        PotShakeLoop,
        CoinCount,
        CollectPotBonusCoins,

        LevelUpProgressBarLoop,
        BonusChestAppear,
        BonusChestAppearJinjle,
        BonusChestMove,
        BonusChestOpen,
        AlertNotify,
        LevelUpNumberScroll,
        LevelUpWinJingle,

    }

}
