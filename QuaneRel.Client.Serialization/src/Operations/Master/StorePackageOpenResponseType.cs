namespace QuaneRel.Operations.Master
{
    /// <summary>
    /// Negative values are internal errors and 0 is success. Positive values name a specific
    /// refusal such as NotEnoughGems.
    /// </summary>
    public enum StorePackageOpenResponseType : short
    {
        InternalClientError = -2, // local error
        InternalServerError = -1, // error of another user - friend or booth owner
        Ok = 0,
        NotEnoughGems = 1,
        CardsLimitReached = 2,
        PurchaseExpired = 3,
        WrongItemsAmount = 4
    }
}
