/*
 * Opens profile data for any user from their PublishedInfo, which comes from the static import of
 * User.
 */
using static QuaneRel.Db.Model.Entities.User;

public interface IAnyProfileContextHolder {
    void OpenAnyUserProfileData(PublishedInfo userPublishedInfo);
}
