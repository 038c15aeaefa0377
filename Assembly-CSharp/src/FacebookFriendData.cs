// FacebookFriendData
public class FacebookFriendData : ICycleItemData
{
    #region Properties

    public string Name { get; set; }
    public bool IsSelected { get; set; }
    /// <summary>
    /// FacebookFriendContext forwards selection toggles to its carousel only when this id is
    /// nonzero.
    /// </summary>
    public long FacebookId { get; set; }
    public string FacebookIdToken { get; set; }
    public string PhotoUrl { get; set; }

    #endregion
}
