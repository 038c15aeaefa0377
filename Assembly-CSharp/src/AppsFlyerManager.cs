/*
 * Sets the AppsFlyer key, app ID and GCM project number when the component starts. It passes
 * conversion-data loading and receipt validation straight to the AppsFlyer calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyerManager : MonoBehaviour {

	void Start()
	{
		AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setAppID("YOUR_APP_ID");
		AppsFlyer.setGCMProjectNumber(string.Empty);
	}

	void GetConversionData(){
		AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
	}

	void ValidatePurchase(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> additionalParams)
	{
		AppsFlyer.validateReceipt(publicKey, purchaseData, signature, price, currency, additionalParams);
	}
}
