using EZData;
using UnityClient.Common;

namespace UI.Menu.Score.Handlers {
	/// <summary>
	/// Each Start sets the bound flag, so the continue control is shown.
	/// </summary>
	public class ContinueVisibilityHandler : ISuccessor, IUpdatable {
		Property<bool> _continueVisible;
		public ContinueVisibilityHandler () {}

		public void Configure (Property<bool> continueVisible) {
			_continueVisible = continueVisible;
		}

		public void Start () {
			_continueVisible.SetValue (true, false);
		}

		public void Update () {}

		public ISuccessor Successor {
			get;
			set;
		}
	}
}
