/*
 * Looks up one guild by the bound Name and exposes the outcome to the UI as a bindable list of at
 * most one info context plus a bindable error text. Find resets both, sends the request, and the
 * reply callback either adds the entry or sets a localized error. The Obsolete attribute passes
 * true, so any code that references this class fails to compile.
 */
using System;
using EZData;
using static QuaneRel.Db.Model.Entities.Guild;
using Ninject;
using UnityClient;

namespace QuaneRel.Context.Menu.Orden {
	[Obsolete("This class is obsolete. Use OrdenSearcher instead.", true)]
	public class SearchOrdenContext : EZData.Context{
		private readonly INetworkManager _networkManager;
		private PublishedInfo _publishedInfo;

		public SearchOrdenContext (INetworkManager networkManager) {
			_networkManager = networkManager;
		}

		[Inject]
		public OrdenContext ordenContext { get; set; }

		/// <summary>
		/// Result and Error are cleared before the request so a repeated search starts empty; the
		/// reply arrives later through OnReceived, so callers see the outcome only after it fires.
		/// </summary>
		public void Find () {
			Result.Clear ();
			Error = String.Empty;
			_networkManager.Client.MasterService.GuildService.RetrieveGuildInfo (Name).OnReceived += res => {
				if (res.HasResult) {
					if (res.Result.IsValid) {
						// The entry is built with the static NetworkManager.Instance and the
						// lowercase ordenContext property, not with the injected _networkManager
						// or the OrdenContext property declared below.
						OrdenInfoContext ordenInfoContext = new OrdenInfoContext (NetworkManager.Instance, res.Result, 1, ordenContext, false);
						Result.Add (ordenInfoContext);
					} else {
						// Set when the server answered but the guild info is not valid; no entry
						// is added in that case.
						Error = Language.Get ("ORDEN_SEARCH_RESULT_IS_INVALID", "localization");
					}
				} else {
					// Set when the reply carries no result at all.
					Error = Language.Get ("ORDEN_SEARCH_NO_RESULT", "localization");
				}
			};
		}

		[Inject]
		public OrdenContext OrdenContext { get; set; }

		#region Name

		private readonly Property<string> _privateNameProperty = new Property<string> ();
		public Property<string> NameProperty { get { return _privateNameProperty; } }

		public string Name {
			get { return NameProperty.GetValue (); }
			set { NameProperty.SetValue (value, false); }
		}

		#endregion

		#region Visible

		private readonly Property<bool> _privateVisibleProperty = new Property<bool> ();
		public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

		public bool Visible {
			get { return VisibleProperty.GetValue (); }
			set { VisibleProperty.SetValue (value, false); }
		}

		#endregion

		#region Error

		private readonly Property<string> _privateErrorProperty = new Property<string> ();
		public Property<string> ErrorProperty { get { return _privateErrorProperty; } }

		public string Error {
			get { return ErrorProperty.GetValue (); }
			set { ErrorProperty.SetValue (value, false); }
		}

		#endregion

		#region Result

		private readonly Collection<OrdenInfoContext> _privateResult = new Collection<OrdenInfoContext> ();
		public Collection<OrdenInfoContext> Result { get { return _privateResult; } }

		#endregion

	}
}
