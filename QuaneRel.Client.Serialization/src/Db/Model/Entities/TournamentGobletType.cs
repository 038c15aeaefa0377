namespace QuaneRel.Db.Model.Entities
{
    /// <summary>
    /// None is 0, so an unset goblet type reads as None.
    /// </summary>
    public enum TournamentGobletType
    {
        None,// participates only in League and Rating
        Global,
        Guild,
        Character,
    }
}
