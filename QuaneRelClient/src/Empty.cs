namespace QuaneRel.Client
{
    /// <summary>
    /// The result of an operation that completes without a value.
    /// </summary>
    public struct Empty
    {
    }
}
