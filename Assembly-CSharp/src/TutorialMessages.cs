/*
 * Declares MessageBase subclasses. Most add no members, so the type alone tells what was sent. A
 * few carry a payload that is set through their constructor: a client state, a tutorial type, or a
 * panel with a visibility flag.
 */
using UnityClient.Messaging;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient.UI;

public class FullscreenTapMessage : MessageBase
{
}

public class BattleEndMessage : MessageBase
{
}

public class BattleStartMessage : MessageBase
{
}

public class UserNameSetMessage : MessageBase
{
}

public class HeroesButtonTapMessage : MessageBase
{
}

public class ChooseButtonTapMessage : MessageBase
{
}

public class TalentsButtonTapMessage : MessageBase
{
}

public class BattleButtonTapMessage : MessageBase
{
}

public class ChestRewardPopupCloseMessage : MessageBase
{
}

public class MatchResultNextTapMessage : MessageBase
{
}

public class UserSetNamePopupShowMessage : MessageBase
{
}

public class MainLobbyEnterMessage : MessageBase
{
}

public class ServerStateChangedMessage : MessageBase
{
    /// <summary>
    /// Public field set by the constructor; there is no parameterless constructor, so a state must
    /// always be supplied.
    /// </summary>
    public QuaneRel.Client.ClientState State;

    public ServerStateChangedMessage(QuaneRel.Client.ClientState state)
    {
        this.State = state;
    }
}

public class MainEntryPointOnAuthenticatedMessage : MessageBase
{
}

public class OpenChestMessage : MessageBase
{
}

public class CollectChestScreenCloseMessage : MessageBase
{
}

public class UnlockChestPopupOpenMessage : MessageBase
{
}

public class UnlockChestButtonTapMessage : MessageBase
{
}

public class TalentInCollectionTapMessage : MessageBase
{
}

public class TalentInfoButtonTapMessage : MessageBase
{
}

public class TalentInfoPopupCloseMessage : MessageBase
{
}

public class TalentUpgradeTapMessage : MessageBase
{
}

public class MatchResultVictoryMessage : MessageBase
{
}

public class TutorialCompleteMessage : MessageBase
{
	/// <summary>
	/// Holds the tutorial type passed to the constructor.
	/// </summary>
	public TutorialType TutorialTypeName;
	public TutorialCompleteMessage(TutorialType tutorialType)
	{
		TutorialTypeName = tutorialType;
	}
}

/// <summary>
/// Same payload as TutorialCompleteMessage, but a distinct type, so the two can be told apart by
/// type alone.
/// </summary>
public class TutorialCompleteVithResponseMessage : MessageBase
{
	public TutorialType TutorialTypeName;
	public TutorialCompleteVithResponseMessage(TutorialType tutorialType)
	{
		TutorialTypeName = tutorialType;
	}
}

public class ChestUnlockingProcessMessage : MessageBase
{
}

public class PanelVisiblePropertyCheckMessage : MessageBase
{
	/// <summary>
	/// CheckVisability holds the visible flag and CheckPanel the panel it refers to; both come from
	/// the constructor.
	/// </summary>
	public bool CheckVisability;
	public PanelType CheckPanel;

	public PanelVisiblePropertyCheckMessage(bool visible, PanelType panel)
	{
		CheckVisability = visible;
		CheckPanel = panel;
	}
}

public class VictoryChestCollectMessage : MessageBase
{
	
}

public class VictoryChestCloseMessage : MessageBase
{
	
}

public class NewHeroChooseMessage : MessageBase
{
	
}

public class ReloadGameAfterPauseMessage : MessageBase
{
	
}

public class TalentCollectionSortedMessage : MessageBase
{
	
}
