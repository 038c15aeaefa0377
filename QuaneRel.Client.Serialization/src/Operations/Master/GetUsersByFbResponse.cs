/*
 * Returns the users matched to those long ids.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class GetUsersByFbResponse
    {
        [DataMember(Code = 0)]
        public User.PublishedInfo[] Result { get; set; }
    }
}
