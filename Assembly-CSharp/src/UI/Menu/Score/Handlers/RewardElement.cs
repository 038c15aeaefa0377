/*
 * Pairs a ScoreRewardCounter with bound Value and Visible properties. Configure gives the counter
 * the Value property to write into and a callback that makes the element visible. Counter is
 * exposed so handlers can link counters into successor chains.
 */
using System;
using EZData;
using UI.Menu.Score.Successors;

namespace UI.Menu.Score.Handlers {
	public class RewardElement {
		#region data
		readonly Property<int> _privateValueProperty = new Property<int> ();

		readonly Property<bool> _privateVisibleProperty = new Property<bool> ();
		readonly ScoreRewardCounter _counter;
		#endregion

		#region construction
		public RewardElement (ScoreRewardCounter counter) {
			_counter = counter;
		}
		#endregion

		/// <summary>
		/// The start and end values, finish callback and instant flag are passed through to the
		/// counter unchanged.
		/// </summary>
		public void Configure (int startValue, int endValue, Action countFinished = null, bool instant = false) {
			SimpleLogger.Logger.Log ("startValue = " + startValue + ", endValue = " + endValue);
			_counter.SetData (startValue, endValue, ValueProperty, () => {
				Visible = true;
			}, countFinished, instant);
		}

		public void SetCountFinishedAction (Action countFinished) {
			_counter.SetCountFinishedAction (countFinished);
		}

		/// <summary>
		/// Call Configure first, so the counter has its range and target property.
		/// </summary>
		public void StartCounter () {
			_counter.Start ();
		}

		#region properities
		public ScoreRewardCounter Counter {
			get { return _counter; }
		}

		public Property<int> ValueProperty {
			get { return _privateValueProperty; }
		}

		public int Value {
			get {
				return ValueProperty.GetValue ();
			}
			set {
				ValueProperty.SetValue (value, false);
			}
		}

		public Property<bool> VisibleProperty {
			get { return _privateVisibleProperty; }
		}

		public bool Visible {
			get {
				return VisibleProperty.GetValue ();
			}
			set {
				VisibleProperty.SetValue (value, false);
			}
		}
		#endregion
	}
}
