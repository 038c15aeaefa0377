/*
 * Keeps the player's tutorial progress in one shared, lazily created instance, backed by a
 * protobuf-serialized TutorialData record stored under the "TutorialData" key in the client
 * storage service. Load must run before anything reads _data. It either deserializes bytes already
 * placed in LoadedBytes or fetches them from the server, then raises OnDataLoaded. Each setter and
 * mutating method changes _data and calls Save, which serializes the whole record, refreshes
 * LoadedBytes and stores it asynchronously, raising OnDataSaved on success. Saved handler type
 * names can later be turned back into TutorialHandler objects through a Ninject kernel.
 */
using Ninject;
using System;
using Tutorial.Menu;
using QuaneRel.Utils;

namespace Tutorial
{
	public class TutorialDataHandler
	{
		/// <summary>
		/// Created on the first read of Instance and reused afterwards.
		/// </summary>
		private static TutorialDataHandler _instance;
		private readonly ProtobufSerializer<TutorialData> _serializer = new ProtobufSerializer<TutorialData> ();

		/// <summary>
		/// Holds the latest serialized record. If set before Load, Load uses it instead of calling
		/// the server, and every Save overwrites it.
		/// </summary>
		public byte[] LoadedBytes;
		private TutorialData _data;

		public Action OnDataLoaded;
		public Action OnDataSaved;

		/// <summary>
		/// Having no access modifier, this constructor is private, so Instance is the only way to
		/// obtain an object.
		/// </summary>
		TutorialDataHandler ()
		{
		}

		public static TutorialDataHandler Instance {
			get {
				if (_instance == null) {
					_instance = new TutorialDataHandler ();

				}

				return _instance;
			}
		}

		/// <summary>
		/// The int is compared against PhaseResult.Completed elsewhere in this class, and every
		/// assignment triggers a full Save.
		/// </summary>
		public int IsPhase1Completed {
			get { return _data.IsPhase1Completed; }
			set {
				_data.IsPhase1Completed = value;
				Save ();
			}
		}

		public int IsPhase2Completed {
			get {  return _data.IsPhase2Completed;}
			set { 
				_data.IsPhase2Completed = value;
				Save ();
			}
		}

		public int IsPhase3Completed {
			get {  return _data.IsPhase3Completed;}
			set { 
				_data.IsPhase3Completed = value;
				Save ();
			}
		}

		public int Phase2Step {

			get { return _data.Phase2Step; }

			set {
				_data.Phase2Step = value;
				Save ();
			}
		}

		public int Phase3Step {
			get { return _data.Phase3Step; }
			set {
				_data.Phase3Step = value;
				Save ();
			}
		}

		public void FuseRegisterTutorialStep (int step)
		{
			// Step 0 always registers and resets the stored step, while any other step is sent
			// only if it is higher. For example, with StepOnServer 3, step 2 is ignored and step 5
			// is sent with the seconds since the last registered step. The timer then restarts
			// from the server clock.
			if (step == 0 || _data.StepOnServer < step) {
				_data.StepOnServer = step;
				FuseboxxManager.Instance.EventHadnler.RegisterTutorialStep (NetworkManager.Instance.Client.User.DbEntity, _data.StepOnServer, (int)(NetworkManager.Instance.Client.ServerUtcNow - _data.LastStepFinishedTime).TotalSeconds);
				_data.LastStepFinishedTime = NetworkManager.Instance.Client.ServerUtcNow;
				Save ();
			}

		}


		public void Load ()
		{

			if (LoadedBytes != null) {
				_data = _serializer.Deserialize (LoadedBytes);

				if (OnDataLoaded != null) {
					OnDataLoaded ();
				}

				SimpleLogger.Logger.Log<TutorialDataHandler> ("Load -> LoadedBytes != null");

			} else {
				SimpleLogger.Logger.Log<TutorialDataHandler> ("Load -> try ClientStorageService.RetrieveAll");
				// The handler runs when retrieval completes, so _data stays unset and OnDataLoaded
				// is not raised until then.
				NetworkManager.Instance.Client.MasterService.ClientStorageService.RetrieveAll (new []{ "TutorialData" }).OnReceived +=delegate(QuaneRel.IOperationResult<System.Collections.Generic.Dictionary<string, byte[]>> res) {
					SimpleLogger.Logger.Log<TutorialDataHandler> ("Load -> res.HasResult = " + res.HasResult + ", (res.Result != null) =" + (res.Result != null) + ", res.Result.ContainsKey ('TutorialData') = " + (res.Result != null && res.Result.ContainsKey ("TutorialData")));

					// A failed or null response only logs an error and leaves _data unset. A
					// successful response lacking the key means no record exists yet, so a new one
					// starting at Phase2Step 1 and Phase3Step 0 is created and saved.
					if (res.HasResult && res.Result != null && res.Result.ContainsKey ("TutorialData")) {

						var bytes = res.Result ["TutorialData"];
						LoadedBytes = bytes;
						_data = _serializer.Deserialize (bytes);

						if (OnDataLoaded != null) {
							OnDataLoaded ();
						}

					} else if (!res.HasResult || res.Result == null) {
						SimpleLogger.Logger.Log<TutorialDataHandler> (SimpleLogger.Logger.Level.Error, "TutorialDataHandler -> ClientStorageService.RetrieveAll failed");
					} else {
						_data = new TutorialData{ Phase2Step = 1, Phase3Step = 0 };
						Save ();
					}


				};
			}
		}

		void Save ()
		{
			// The entire record is sent on every call, not only the field that changed.
			var bytes = _serializer.SerializeToBytes (_data);
			LoadedBytes = bytes;
			var dict = new System.Collections.Generic.Dictionary<string, byte[]>{ { "TutorialData", bytes } };

			NetworkManager.Instance.Client.MasterService.ClientStorageService.StoreAll (dict).OnReceived +=delegate(QuaneRel.IOperationResult<bool> res) {

				SimpleLogger.Logger.Log<TutorialDataHandler> ("Save -> res.HasResult = " + res.HasResult + ", res.Result = " + res.Result, true);

				if (res.HasResult && res.Result) {
					if (OnDataSaved != null) {
						OnDataSaved ();
					}
				} else {
					SimpleLogger.Logger.Log<TutorialDataHandler> (SimpleLogger.Logger.Level.Error, "TutorialDataHandler -> ClientStorageService.StoreAll  failed (E4401)");
				}

			};
		}

		public void SavePhase2TutorialHandler (string phase2TutorialHandlerName)
		{
			SimpleLogger.Logger.Log ("phase2TutorialHandlerName = " + phase2TutorialHandlerName);
			_data.Phase2TutorialHandlerName = phase2TutorialHandlerName;
			Save ();

		}

		public void SavePhase3TutorialHandler (string phase3TutorialHandlerName)
		{
			SimpleLogger.Logger.Log ("phase3TutorialHandlerName = " + phase3TutorialHandlerName);
			_data.Phase3TutorialHandlerName = phase3TutorialHandlerName;
			Save ();
		}

		public TutorialHandler LoadPhase2LastSaveTutorialHandler (IKernel kernel)
		{
			var typeName = _data.Phase2TutorialHandlerName;

			if (string.IsNullOrEmpty (typeName)) {
				return null;
			}
			
			// The stored string must be a name Type.GetType can resolve, and the kernel-built
			// object must derive from TutorialHandler for the cast to succeed.
			var type = Type.GetType (typeName);
			return (TutorialHandler)kernel.Get (type);

		}

		public TutorialHandler LoadPhase3LastSaveTutorialHandler (IKernel kernel)
		{
			var typeName = _data.Phase3TutorialHandlerName;

			if (string.IsNullOrEmpty (typeName)) {
				return null;
			}
			
			var type = Type.GetType (typeName);
			return (TutorialHandler)kernel.Get (type);
		}

		public void CompleteAllTutorial ()
		{
			// Saves only when at least one phase is not yet Completed, skipping a redundant store.
			if (_data.IsPhase1Completed == PhaseResult.Completed && _data.IsPhase2Completed == PhaseResult.Completed && _data.IsPhase3Completed == PhaseResult.Completed) {

				return;

			} else {

				_data.IsPhase1Completed = PhaseResult.Completed;
				_data.IsPhase2Completed = PhaseResult.Completed;
				_data.IsPhase3Completed = PhaseResult.Completed;
				Save ();
			}

		}

		/// <summary>
		/// True only when all three phase flags equal PhaseResult.Completed.
		/// </summary>
		public bool AllTutorialCompleted {
			get { return _data.IsPhase1Completed == PhaseResult.Completed && _data.IsPhase2Completed == PhaseResult.Completed && _data.IsPhase3Completed == PhaseResult.Completed; }
		}
	}
}
