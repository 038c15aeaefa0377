/*
 * Returns a list of published user infos.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class GetUsersResponse
    {
        [DataMember(Code = 0)]
        public User.PublishedInfo[] Users { get; set; }
    }

    
}
