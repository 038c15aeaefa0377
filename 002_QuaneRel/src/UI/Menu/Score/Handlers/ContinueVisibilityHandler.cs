using EZData;
using UnityClient.Common;

namespace UI.Menu.Score.Handlers {
	/// <summary>
	/// Each Start flips the bound flag instead of setting it, so two starts hide the control again.
	/// </summary>
	public class ContinueVisibilityHandler : ISuccessor, IUpdatable {
		Property<bool> _continueVisible;
		public ContinueVisibilityHandler () {}

		public void Configure (Property<bool> continueVisible) {
			_continueVisible = continueVisible;
		}

		public void Start () {
			_continueVisible.SetValue (!_continueVisible.GetValue (), false);
		}

		public void Update () {}

		public ISuccessor Successor {
			get;
			set;
		}
	}
}
