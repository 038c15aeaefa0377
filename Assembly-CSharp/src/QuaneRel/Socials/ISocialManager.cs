using System;
using QuaneRel.Operations.Master;

namespace QuaneRel.Socials
{
    /// <summary>
    /// The platform's social service (sign-in, link to the game server, restore, achievements).
    /// </summary>
    public interface ISocialManager
    {
        /// <summary>
        /// Raised once per Authenticate call, with false when sign-in failed or is disabled.
        /// </summary>
        event Action<bool> OnAuthenticate;
        event Action<SetAuthenticationFactorResponse> OnLinkToServer;
        event Action OnUnlinkToServer;
        /// <summary>
        /// Raised when RestoreUser ends; true when the linked player's token was stored for the
        /// next start.
        /// </summary>
        event Action<bool> RestoreStatus;

        bool Authenticated { get; }
        bool PermissionsGranted { get; }
        bool SocialPlatformAvailable { get; }
        bool IsLinked { get; }
        string UserId { get; }
        string UserName { get; }

        void EnableAuthentication();
        void Authenticate();
        void SignOut();

        void LinkUserToServer(bool allowUnlinkingExisting);
        void UnlinkUserToServer();
        void RestoreUser();

        void ShowAchievementsUI();
        /// <summary>
        /// True when the achievement is already unlocked.
        /// </summary>
        bool AchievementLockStatus(EAchievement achievement);
        void UnlockAchievement(EAchievement achievement);
        /// <summary>
        /// Adds one step to an incremental achievement.
        /// </summary>
        void UpdateProgress(EAchievement achievement);
    }
}
