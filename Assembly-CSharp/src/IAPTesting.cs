/*
 * Unity component that starts an in-app purchase check when a main-lobby-enter message arrives.
 * Start registers for that message, resolves an adapter, loads its static data and configures it
 * with the Android billing client. Handle calls Connect on the adapter. When the adapter reports
 * Connected, the component asks it to retrieve products.
 */
using UnityEngine;
using IoC;
using KnigtSaga.IAP;
using UnityClient.Store.IAP;
using UnityClient;
using UnityClient.Messaging;



public class IAPTesting : MonoBehaviour, IHandleMessage<MainLobbyEnterMessage> {
	private const string _IAP_STATIC_DATA_PATH = "IAP/IapProductIdAdapter";
	private INetworkManager _networkManagerContain;
	/// <summary>
	/// Looks up NetworkManager.Instance on first read and reuses the cached value after that.
	/// </summary>
	private INetworkManager _networkManager {
		get {
			if (_networkManagerContain == null) {
				_networkManagerContain = NetworkManager.Instance;
			}
			return _networkManagerContain;
		}
	}
	


	private IapStaticData _iapStaticData;
	private IapAdapter _iapAdapter;

	
	public void Handle (object sender, MainLobbyEnterMessage message)
	{
		Debug.Log ("[IAPTesting] Handle - OK");
		this.StartToCheck ();

	}

	void Start() {
		// Removing any earlier registration before subscribing keeps this component registered
		// only once.
		MessageBus.Global.Unsubscribe<MainLobbyEnterMessage>(this);
		MessageBus.Global.Subscribe<MainLobbyEnterMessage>(this);
		
		_iapAdapter = Ioc.Resolve<IapAdapter>();
		_iapStaticData = StaticDataLoader.Load<IapStaticData>(_IAP_STATIC_DATA_PATH);
		// Handle calls Connect on this adapter, so Start must finish configuring it before a lobby
		// message can be handled.
		_iapAdapter.Configure(AndroidInAppPurchaseManager.Client, _iapStaticData);
		_iapAdapter.OnIapStatusChanged += OnIapAdapterStatusChanged;
	}

	void OnDestroy()
	{
		MessageBus.Global.Unsubscribe<MainLobbyEnterMessage>(this);
		AndroidInAppPurchaseManager.Client.ActionRetrieveProducsFinished -= OnRetrieveProductFinishedHandler;
		UnityEngine.Debug.Log("[IAPTesting] Destroyed");
	}


	private void OnIapAdapterStatusChanged(IapAdapter.IapStatus status)
	{
		UnityEngine.Debug.LogFormat("[IAPTesting] OnIapAdapterStatusChanged - status: {0}", status);
		// Only Connected starts product retrieval. ReadyToPurchase and any other status do nothing
		// beyond the log line.
		switch (status) {
		case IapAdapter.IapStatus.Connected:
			RetrieveInProductInfo();
			break;
		case IapAdapter.IapStatus.ReadyToPurchase:
			break;
		}
	} 


	private void RetrieveInProductInfo()
	{
		_iapAdapter.RetrieveProduct();
	}
	
	private bool _isProductRetrieved;


	private void StartToCheck()
	{
		_iapAdapter.Connect();
	}

	private void OnRetrieveProductFinishedHandler(BillingResult result) {
		// The handler detaches itself before anything else, so each subscription fires it once.
		AndroidInAppPurchaseManager.Client.ActionRetrieveProducsFinished -= OnRetrieveProductFinishedHandler;
		// A failed result is ignored and leaves _isProductRetrieved false.
		if(result.IsSuccess) {
			AndroidInventory Inventory = AndroidInAppPurchaseManager.Client.Inventory;
			this._isProductRetrieved = true;
			UnityEngine.Debug.LogFormat("[IAPTesting] OnRetrieveProductFinishedHandler: OK");
			for (int i = 0; i <  Inventory.Products.Count; i++) {
				GoogleProductTemplate pTemplate = Inventory.Products[i];
				UnityEngine.Debug.LogFormat("[IAPTesting] OnRetrieveProductFinishedHandler - invetory: productName: {0}, productPrice: {1}, currencyCode: {2}, productType: {3}, productDescription:{4}", pTemplate.Title, 
				                            pTemplate.Price, pTemplate.PriceCurrencyCode, pTemplate.ProductType, pTemplate.Description);
			}
		}
	}    
}
