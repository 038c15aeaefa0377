/*
 * Forwards the server's chest events to the client's chest context. The constructor attaches
 * handlers to seven events of the master service's ChestsService. A chest added or unlocked on the
 * server is looked up by id in the user's stored chests and passed to ChestContext.Create or
 * ChestContext.Unlock. Error events are logged at Error level; the data event is only logged and
 * the opened event is ignored. Destroy detaches the same seven handlers; until it runs, the event
 * source keeps calling this instance.
 */
using System.Linq;
using Ninject;
using UniRx;
using UnityClient;
using UnityEngine;
using EZData;

namespace QuaneRel.Chests
{
	using Client;
	using Client.Chests;
	using Db.Model.Entities;
	using Common;

	public class ChestService : EZData.Context
	{
		private readonly INetworkManager _networkManager;

		/// <summary>
		/// The injected value lives in the VariableContext below; ChestContext follows the same
		/// pattern.
		/// </summary>
		[Inject]
		public UnlockChestPopup UnlockChestPopup
        {
			get { return UnlockChestPopupEzVariableContext.Value; }
			set { UnlockChestPopupEzVariableContext.Value = value; }
		}
		public readonly VariableContext<UnlockChestPopup> UnlockChestPopupEzVariableContext =
			new VariableContext<UnlockChestPopup>(null);

		[Inject]
		public ChestContext ChestContext
        {
			get { return ChestContextEzVariableContext.Value; }
			set { ChestContextEzVariableContext.Value = value; }
		}
		public readonly VariableContext<ChestContext> ChestContextEzVariableContext =
			new VariableContext<ChestContext>(null);

		/// <summary>
		/// Subscribes in the constructor, so the service reacts to server events from construction
		/// until Destroy.
		/// </summary>
		public ChestService(INetworkManager networkManager)
		{
			_networkManager = networkManager;

            _networkManager.Client.MasterService.ChestsService.ChestOpenedReceived += ChestsService_ChestOpenedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestOpenErrorReceived += ChestsService_ChestOpenErrorReceived;

            _networkManager.Client.MasterService.ChestsService.ChestAddedReceived += ChestsService_ChestAddedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestAddErrorReceived += ChestsService_ChestAddErrorReceived;

            _networkManager.Client.MasterService.ChestsService.ChestDataReceived += ChestsService_ChestDataReceived;

            _networkManager.Client.MasterService.ChestsService.ChestUnlockedReceived += ChestsService_ChestUnlockedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestUnlockErrorReceived += ChestsService_ChestUnlockErrorReceived;
        }

        private void ChestsService_ChestOpenedReceived(object sender, ValueChangedEventArgs<ChestsService.ChestContent> e) { }

        private void ChestsService_ChestOpenErrorReceived(object sender, ValueChangedEventArgs<ChestOpenResult> e)
        {
            SimpleLogger.Logger.Log<ChestService>(SimpleLogger.Logger.Level.Error, "ChestsService_ChestOpenErrorReceived -> chest id = " + e.Value.ChestId, false);
        }

        /// <summary>
        /// The payload's id is used to find the user's own UserChest instance, and that instance is
        /// what ChestContext receives.
        /// </summary>
        private void ChestsService_ChestAddedReceived(object sender, ValueChangedEventArgs<UserChest> e)
		{
            SimpleLogger.Logger.Log<ChestService>("ChestsService_ChestAddedReceived, chest id = " + e.Value.Id + ", chest type = " + e.Value.ChestType.Name, false);

            // First throws InvalidOperationException if the user's chest list holds no chest with
            // that id.
            UserChest newUserChest = _networkManager.Client.User.DbEntity.Chests.First(c => c.Id == e.Value.Id);
            ChestContext.Create(newUserChest);
        }

        private void ChestsService_ChestAddErrorReceived(object sender, ValueChangedEventArgs<ChestStatus> e)
        {
            SimpleLogger.Logger.Log<ChestService>(SimpleLogger.Logger.Level.Error, "ChestsService_ChestAddErrorReceived -> chest status = " + e.Value, false);
        }

        private void ChestsService_ChestDataReceived(object sender, System.EventArgs e)
        {
            SimpleLogger.Logger.Log<ChestService>("ChestsService_ChestDataReceived", false);
        }

        private void ChestsService_ChestUnlockedReceived(object sender, ValueChangedEventArgs<UserChest> e)
        {
            SimpleLogger.Logger.Log<ChestService>("ChestsService_ChestUnlockedReceived, chest id = " + e.Value.Id + ", chest type = " + e.Value.ChestType.Name, false);

            // Same lookup as for added chests; the chest found goes to ChestContext.Unlock.
            UserChest newUserChest = _networkManager.Client.User.DbEntity.Chests.First(c => c.Id == e.Value.Id);
            ChestContext.Unlock(newUserChest);
        }

        private void ChestsService_ChestUnlockErrorReceived(object sender, ValueChangedEventArgs<ChestOpenResult> e)
        {
            SimpleLogger.Logger.Log<ChestService>(SimpleLogger.Logger.Level.Error, "ChestsService_ChestUnlockErrorReceived, chest id = " + e.Value.ChestId, false);
        }

        /// <summary>
        /// Each -= must match a += in the constructor; any handler added there but not removed here
        /// stays attached.
        /// </summary>
        public void Destroy()
		{
            _networkManager.Client.MasterService.ChestsService.ChestOpenedReceived -= ChestsService_ChestOpenedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestOpenErrorReceived -= ChestsService_ChestOpenErrorReceived;

            _networkManager.Client.MasterService.ChestsService.ChestAddedReceived -= ChestsService_ChestAddedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestAddErrorReceived -= ChestsService_ChestAddErrorReceived;

            _networkManager.Client.MasterService.ChestsService.ChestDataReceived -= ChestsService_ChestDataReceived;

            _networkManager.Client.MasterService.ChestsService.ChestUnlockedReceived -= ChestsService_ChestUnlockedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestUnlockErrorReceived -= ChestsService_ChestUnlockErrorReceived;
        }
    }
}
