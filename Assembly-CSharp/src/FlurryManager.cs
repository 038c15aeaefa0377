using UnityClient.Store;
using UnityEngine;

/// <summary>
/// The game's Flurry reporter for purchases; the Flurry SDK is not part of this build, so the
/// events it gets are written to the log, as FlurryService does.
/// </summary>
public class FlurryManager
{
    static FlurryManager _instance;

    private FlurryManager() { }

    public static FlurryManager Instance
    {
        get { return _instance ?? (_instance = new FlurryManager()); }
    }

    /// <summary>
    /// Reports a completed in-app purchase with the product's price.
    /// </summary>
    public void RegisterIAPEvent(IIapProduct product)
    {
        Debug.Log("Flurry IAP: " + product.Id + ", " + product.Price + " " + product.CurrencyCode);
    }
}
