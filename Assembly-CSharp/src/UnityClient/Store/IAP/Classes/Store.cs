namespace UnityClient.Store.IAP.Classes
{
    /// <summary>
    /// Log category of the in-app store.
    /// </summary>
    public class Store
    {
    }
}
