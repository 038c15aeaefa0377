/*
 * Kind of user report, where Problem is zero and Suggestion is one.
 */
namespace QuaneRel.Db.Model.Entities
{
    public enum ReportType
    {
        Problem,
        Suggestion
    }
}
