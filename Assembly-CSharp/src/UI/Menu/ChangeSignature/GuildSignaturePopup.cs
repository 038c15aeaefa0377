/*
 * Sends the edited signature to the guild admin service. On a positive reply it raises
 * OnSignatureChanged with the text and hides the popup; on any other reply it logs the guild id
 * with error code E4402 and leaves the popup open.
 */
namespace UI.Menu.ChangeSignature
{
    using System;
    using Assets.Scripts.Contexts.MenuContext;
    using QuaneRel;
    using UnityClient;
    using UnityClient.Common;

    public class GuildSignaturePopup : SignaturePopup
    {
        private readonly INetworkManager _networkManager;

        public GuildSignaturePopup(INetworkManager networkManager, ShadowPopup shadowPopup)
            : base(shadowPopup)
        {
            _networkManager = networkManager;
        }

        public event Action<string> OnSignatureChanged;

        public override void ChangeSignature()
        {
            // The request carries Signature as it is now, but the callback reads Signature again
            // when the reply arrives, so an edit made in the meantime is what listeners receive.
            _networkManager.Client.MasterService.GuildService.Admin.SetSignature(Signature).OnReceived += res =>
                                        {
                                            // A reply without a result counts as failure just like
                                            // a false result.
                                            if (res.HasResult && res.Result)
                                            {
                                                SimpleLogger.Logger.Log("Signature changed successfull");
                                                // Listeners run before Visible is cleared, the
                                                // reverse of UserSignaturePopup.
                                                if (OnSignatureChanged != null)
                                                    OnSignatureChanged(Signature);

                                                Visible = false;
                                            }
                                            else
                                            {
                                                SimpleLogger.Logger.Log("Change guild " +
                                                                        _networkManager.Client.MasterService.GuildService
                                                                                       .Guild.Id + " signature failed (E4402)");
                                            }
                                        };
        }
    }
}
