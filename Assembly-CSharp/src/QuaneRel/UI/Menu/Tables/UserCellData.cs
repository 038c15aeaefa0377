using static QuaneRel.Db.Model.Entities.Character;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Utils;
using UnityClient;

namespace QuaneRel.UI.Menu.Tables
{
    /// <summary>
    /// Data class for user cell
    /// </summary>
    public class UserCellData
    {
        /// <summary>
        /// Source entity; UserCellContext reads it again for guild, badge and Facebook data.
        /// </summary>
        public readonly PublishedInfo rawData;

        /// <summary>
        /// Member policy statuses
        /// </summary>
        public enum MemberStatus
        {
            /// <summary>
            /// Negative values are the states outside the clan; ranks start at 0 (Clan_Member) and
            /// count up in declaration order.
            /// </summary>
            Stranger = -3,
            Invited = -2,
            Requesting = -1,
            Clan_Member = 0,
            Elder,
            Inner_Circle,
            Council,
            Senior,
            Acolyte,
            Initiate
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public UserCellData()
        {
        }

        /// <summary>
        /// Fully defined constructor
        /// </summary>
        /// <param name="user"></param>
        /// <param name="status"></param>
        /// <param name="number"></param>
        public UserCellData(PublishedInfo user, MemberStatus status, int number = 0)
        {
            rawData = user;

            // Needs a logged-in client; the local player always counts as online.
            IsLocalItem = user.Id == NetworkManager.Instance.Client.User.DbEntity.Id;
            Name = user.Nickname;
            Signature = user.Signature ?? string.Empty;
            Online = user.IsActive || IsLocalItem;
            IsInGame = user.IsInGame;
            IsWithTeam = user.IsWithTeam;
            Number = number;
            Xp = user.XP;
            Rating = user.Rating;
            // A failing Level read becomes level 0 and is logged, so the binder hides the level
            // widgets instead of stopping the whole row.
            try
            {
                Level = user.Level;
            }
            catch (System.Exception e)
            {
                Level = 0;
                UnityEngine.Debug.LogError("Error caught: " + e.Message);
            }


            // Uses Level from above, so it is 0 when the read failed.
            UserXP = BalanceUtils.UserLevelProgress01(NetworkManager.Instance, user.XP, Level);

            // Each character field is guarded on its own, so one bad field blanks only itself and
            // the others still fill in.
            ClassVisible = (user.SelectedCharacter != null);
            try
            {
                ClassIcon = ClassVisible ? user.SelectedCharacter.Class.Name.ToLower() : string.Empty;
            }
            catch (System.Exception e)
            {
                ClassIcon = string.Empty;
                UnityEngine.Debug.LogError("Error caught: " + e.Message);
            }
            try
            {
                ClassLevel = ClassVisible ? user.SelectedCharacter.Level : 0;
            }
            catch (System.Exception e)
            {
                ClassLevel = 0;
                UnityEngine.Debug.LogError("Error caught: " + e.Message);
            }
            try
            {
                ClassXP = ClassVisible ? BalanceUtils.CalculateCharacterXP(NetworkManager.Instance, user.SelectedCharacter) : 0;
            }
            catch (System.Exception e)
            {
                ClassXP = 0;
                UnityEngine.Debug.LogError("Error caught: " + e.Message);
            }

            Flag = user.Country;

            MemberStatus_ = status;
        }

        #region Script properties

        /// <summary>
        /// Place number in the list
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Player's name
        /// </summary>
        public string Name { get; set; }
        public string Signature { get; set; }

        /// <summary>
        /// Player's XP amount
        /// </summary>
        public int Xp { get; set; }
        public int Rating { get; set; }

        /// <summary>
        /// Player's level
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Player's profile XP progress
        /// </summary>
        public float UserXP { get; set; }

        /// <summary>
        /// Actual character class icon name
        /// </summary>
        public string ClassIcon { get; set; }

        /// <summary>
        /// Actual character level
        /// </summary>
        public int ClassLevel { get; set; }

        /// <summary>
        /// Actual character XP
        /// </summary>
        public float ClassXP { get; set; }

        /// <summary>
        /// Character is selected, icon and class level visibility
        /// </summary>
        public bool ClassVisible { get; set; }

        /// <summary>
        /// Player is from this country
        /// </summary>
        public string Flag { get; set; }

        /// <summary>
        /// Is a local item, first in the boards always
        /// </summary>
        public bool IsLocalItem { get; set; }

        /// <summary>
        /// Is displayed with yellow colors in general players list for example
        /// </summary>
        public bool HighLighted { get; set; }

        /// <summary>
        /// Player is online right now
        /// </summary>
        public bool Online { get; set; }

        /// <summary>
        /// Policy status in clan
        /// </summary>
        public MemberStatus MemberStatus_ { get; set; }

        public bool IsInGame { get; set; }
        public bool IsWithTeam { get; set; }

        #endregion
    }
}
