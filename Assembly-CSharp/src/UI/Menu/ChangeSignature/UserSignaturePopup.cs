/*
 * Sends the edited signature to the master service as the user's own. On success it hides the
 * popup and then raises OnSignatureChanged; on failure it only logs error code E4401 and the popup
 * stays open.
 */
namespace UI.Menu.ChangeSignature
{
    using System;
    using Assets.Scripts.Contexts.MenuContext;
    using QuaneRel;
    using UnityClient;
    using UnityClient.Common;
    using UnityEngine;

    public class UserSignaturePopup : SignaturePopup
    {
        private readonly INetworkManager _networkManager;

        public UserSignaturePopup(INetworkManager networkManager, ShadowPopup shadowPopup) : base(shadowPopup)
        {
            _networkManager = networkManager;
        }

        public event Action<string> OnSignatureChanged;

        public override void ChangeSignature()
        {
            // Signature is read again inside the callback, so listeners get the value at reply
            // time rather than at send time.
            _networkManager.Client.MasterService.SetUserSignature(Signature).OnReceived += res =>
                                {
                                    if (res.HasResult && res.Result)
                                    {
                                        SimpleLogger.Logger.Log("Signature changed successfull");
                                        // Hiding comes before the event here, so handlers already
                                        // see the popup closed.
                                        Visible = false;

                                        if (OnSignatureChanged != null)
                                            OnSignatureChanged(Signature);
                                    }
                                    else
                                    {
                                        SimpleLogger.Logger.Log("Change user signature failed (E4401)");
                                    }
                                };
        }
    }
}
