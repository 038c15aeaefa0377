/*
 * Holds the display values of one leaderboard row, either a player or a clan. One of three
 * constructors builds it once from a server entity, and TableSellInfoContext.SetData later copies
 * the values into bindable properties. The user constructor reads level, class and progress
 * values, each in its own guarded block, so one failed read falls back to zero or empty without
 * losing the others. Both clan constructors leave a Guild.PublishedInfo in Obj, which the cell
 * context casts to directly for clan rows.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.UI.Menu;
using QuaneRel.UI.Menu.Tables;
using QuaneRel.Utils;
using SimpleLogger;
using UnityEngine;

[Obsolete("This class is obsolete. Use UserCellData/ClanCellData instead.", true)]
public class LeaderboardCellInfoData : Context, ICycleItemData
{
    /// <summary>
    /// Source entity of the row, passed back to every action delegate. The user constructor stores
    /// the given User.PublishedInfo, and both clan constructors store a Guild.PublishedInfo.
    /// </summary>
    public object Obj { get; set; }
    public int Number { get; set; }
    public string Name { get; set; }
    public int Xp { get; set; }
    public int Level { get; set; }
    public float UserXP { get; set; }
    public string ClassIcon { get; set; }
    public int ClassLevel { get; set; }
    public float ClassXP { get; set; }
    public bool ClassVisible { get; set; }
    public string Flag { get; set; }
    public string MembersCount { get; set; }
    public string JoinCondition { get; set; }
    public bool IsClanItem { get; set; }
    public bool IsLocalItem { get; set; }
    /// <summary>
    /// Clan label for a user row; when it is empty, the cell context looks up the user's guild name
    /// itself.
    /// </summary>
    public string Rank { get; set; }
    public bool HighLighted { get; set; }
    public bool Online { get; set; }
    public string RemoveText { get; set; }
    public string ApproveText { get; set; }
    /// <summary>
    /// These delegates are invoked by the cell's action methods with Obj as the argument.
    /// </summary>
    public TableSellInfoContext.ResponseDelegate OpenDetailDelegate { get; set; }
    public TableSellInfoContext.ResponseDelegate ApproveDelegate { get; set; }
    public TableSellInfoContext.ResponseDelegate RemoveDetailDelegate { get; set; }
    public TableSellInfoContext.IntResponseDelegate PromoteDelegate { get; set; }

    public LeaderboardCellInfoData()
    {
    }

    public LeaderboardCellInfoData(User.PublishedInfo user, int number, string rank)
    {
        Obj = user;
        IsClanItem = false;
        // Marks the row of the player running this client, compared by database id.
        IsLocalItem = user.Id == NetworkManager.Instance.Client.User.DbEntity.Id;
        Name = user.Nickname;
        Online = user.IsActive;
        Number = number;
        Xp = user.XP;

        try
        {
            // Level is read before the progress value because UserLevelProgress01 below is
            // computed from it; a failed read leaves level 0.
            Level = user.Level;
        }
        catch (Exception e)
        {
            Level = 0;
            Debug.LogError("Error caught: " + e.Message);
        }

        UserXP = BalanceUtils.UserLevelProgress01(NetworkManager.Instance, user.XP, Level);

        // Class icon, level and XP are filled only when a character is selected; otherwise they
        // stay empty or zero.
        ClassVisible = user.SelectedCharacter != null;

        try
        {
            if (!ClassVisible)
                ClassIcon = string.Empty;
            else
                ClassIcon = user.SelectedCharacter.Class.Name.ToLower();
        }
        catch (Exception e)
        {
            ClassIcon = string.Empty;
            Debug.LogError("Error caught: " + e.Message);
        }

        try
        {
            ClassLevel = !ClassVisible ? 0 : user.SelectedCharacter.Level;
        }
        catch (Exception e)
        {
            ClassLevel = 0;
            Debug.LogError("Error caught: " + e.Message);
        }

        try
        {
            if (ClassVisible)
                ClassXP = BalanceUtils.CalculateCharacterXP(NetworkManager.Instance, user.SelectedCharacter);
            else
                ClassXP = 0;
        }
        catch (Exception e)
        {
            ClassXP = 0;
            Debug.LogError("Error caught: " + e.Message);
        }

        Flag = user.Country;
        Rank = rank;
    }

    public LeaderboardCellInfoData(GuildShortInfo guild, int number)
    {
        // The short guild info is copied into a Guild.PublishedInfo so that clan rows carry the
        // same Obj type whichever constructor made them; Members is left unset.
        Obj = new Guild.PublishedInfo
        {
            BadgeCustomData = guild.BadgeCustomData,
            Country = guild.Country,
            Flag = guild.Flag,
            GuildBadgePresetInfoId = guild.GuildBadgePresetInfoId,
            Id = guild.Id,
            Image = guild.Image,
            League = guild.League,
            Name = guild.Name,
            XpSum = guild.PersistentXpSum,
            Signature = guild.Signature,
            Status = guild.Status
        };
        IsClanItem = true;
        // An Id of 0 or less never marks the row as the local clan.
        IsLocalItem = guild.Id > 0 && guild.Id == NetworkManager.Instance.Client.MasterService.GuildService.Guild.Id;
        Name = guild.Name;
        Number = number;
        Xp = guild.PersistentXpSum;
        // Left empty, which makes the cell context fetch the member count from the server.
        MembersCount = string.Empty;
        // Statuses other than these three leave JoinCondition null, which also makes the cell
        // context fetch it.
        switch (guild.Status)
        {
            case Guild.JoinStatus.Anyone:
                JoinCondition = "Anyone can join";
                break;
            case Guild.JoinStatus.WithInvite:
                JoinCondition = "Invite needed";
                break;
            case Guild.JoinStatus.WithApproval:
                JoinCondition = "Request to join";
                break;
        }
    }

    public LeaderboardCellInfoData(Guild.PublishedInfo guild, int number)
    {
        Obj = guild;
        IsClanItem = true;
        IsLocalItem = guild.Id > 0 && guild.Id == NetworkManager.Instance.Client.MasterService.GuildService.Guild.Id;
        Name = guild.Name;
        Number = number;
        Xp = guild.XpSum;
        // For example, 12 members show as "12/50 members"; without a member array the text stays
        // empty and is fetched later by the cell.
        MembersCount = !ReferenceEquals(guild.Members, null) ? guild.Members.Length + "/50 members" : string.Empty;
        switch (guild.Status)
        {
            case Guild.JoinStatus.Anyone:
                JoinCondition = "Anyone can join";
                break;
            case Guild.JoinStatus.WithInvite:
                JoinCondition = "Invite needed";
                break;
            case Guild.JoinStatus.WithApproval:
                JoinCondition = "Request to join";
                break;
        }
    }
}
