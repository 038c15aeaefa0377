namespace GameServer
{
    public class Match { }
    public partial class Server
    {
        void RegisterSocial() {}
        void RegisterEconomy() {}
        void RegisterMatch() {}
        void LeaveMatch(Session s) {}
        void LeaveLobby(int id) {}
        void FriendStatusChanged(QuaneRel.Db.Model.Entities.User u, byte code) {}
        QuaneRel.Db.Model.Entities.User.PublishedInfo[] Linked(QuaneRel.Db.Model.Entities.User u, QuaneRel.Db.Model.Entities.UserFriendEntryType t) => new QuaneRel.Db.Model.Entities.User.PublishedInfo[0];
        object FindGuild(int id) => null;
        bool IsMatching(Session s) => false;
        void AddChest(QuaneRel.Db.Model.Services.UserService u, QuaneRel.Db.Model.Entities.UserChest c) {}
        void DeliverUpgrade(QuaneRel.Db.Model.Services.UserService u, QuaneRel.Db.Model.Entities.UserItem i) {}
    }
}
