namespace QuaneRel.Operations.Master
{
    /// <summary>
    /// Negative values are internal errors, 0 is success, and positive values name a refusal.
    /// </summary>
    public enum ChestOpenResponseType : short
    {
        InternalClientError = -2, // local error
        InternalServerError = -1, // error of another user - friend or booth owner
        Ok = 0,
        NotEnoughGold = 1
    }
}
