/*
 * Builds a chat card for a skirmish result between two guilds. The constructor copies names,
 * scores and date, and derives each side's status text and color by comparing the scores. Each
 * click handler sets guild to one side before calling ShowGuildInfo.
 */
using static QuaneRel.Db.Model.Entities.Guild;
using UnityEngine;

public class SkirmishMessageContext : ChatCardContext
{
    /// <summary>
    /// The whole records are kept so the click handlers can hand them on later; only Name is copied
    /// for display.
    /// </summary>
    protected PublishedInfo _guildLeft;
    protected PublishedInfo _guildRight;

    public SkirmishMessageContext(PublishedInfo guildLeft, PublishedInfo guildRight, int leftScore, int rightScore,
        string date, ChatContext chatContext) : base(chatContext, false)
    {
        _guildLeft = guildLeft;
        _guildRight = guildRight;

        SkirmishCardVisible = true;

        LeftName = guildLeft.Name;
        RightName = guildRight.Name;
        LeftScore = leftScore;
        RightScore = rightScore;
        Date = date;

        // For example, scores 3 and 1 give Won and green on the left, Lost and red on the right.
        // Equal scores, including 0 and 0, fall to the yellow Draw branch.
        if (leftScore > rightScore)
        {
            LeftStatus = "Won";
            LeftStatusColor = ChatCardContext.Green;
            RightStatus = "Lost";
            RightStatusColor = ChatCardContext.Red;
        }
        else if (leftScore < rightScore)
        {
            LeftStatus = "Lost";
            LeftStatusColor = ChatCardContext.Red;
            RightStatus = "Won";
            RightStatusColor = ChatCardContext.Green;
        }
        else
        {
            string drawStr = "Draw";
            RightStatus = drawStr;
            LeftStatus = drawStr;

            Color yellow = ChatCardContext.Yellow;
            RightStatusColor = yellow;
            LeftStatusColor = yellow;
        }
    }

    public void LeftInfoClick()
    {
        guild = _guildLeft;
        ShowGuildInfo();
    }

    public void RightInfoClick()
    {
        guild = _guildRight;
        ShowGuildInfo();
    }
}
