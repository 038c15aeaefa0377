/*
 * Shows capture-the-flag notices one at a time in a bound HUD popup. Events wait in a queue, and
 * the head of the queue is the one on screen: TryShowNext sets its caption and colors, then starts
 * a frame timer that dequeues it and shows the next event or hides the popup. Enqueue starts this
 * chain only when the queue goes from empty to one entry; later events wait their turn. Clear
 * drops pending events, cancels the timer and hides the popup. Colors come from the team id given
 * to SetLocalTeamId, so that call has to come before events are shown.
 */
using System;
using System.Collections.Generic;
using EZData;
using UnityEngine;
using UnityClient.Heroes;
using UI.Match.Hud.Handlers;
using UniRx;

namespace UI.Match.Hud
{
		
	public class CTFPopupContext : Context
	{
		/// <summary>
		/// Counted in rendered frames, not seconds; at 60 frames per second one popup lasts one
		/// second.
		/// </summary>
		const int APPEAR_TIME_FRAME = 60;

		/// <summary>
		/// Team 1 gets the blue colors and any other value gets red, so the default 0 shows red
		/// until SetLocalTeamId is called.
		/// </summary>
		byte _localTeamId;

		/// <summary>
		/// TryShowNext picks caption and background colors as a pair by local team.
		/// </summary>
		readonly Color BlueCaptionColor = ColorUtils.HexToColor("93A4D1FF");
		readonly Color RedCaptionColor = ColorUtils.HexToColor("F87277FF");

		readonly Color BlueBackColor = ColorUtils.HexToColor("002DC1A0");
		readonly Color RedBackColor = ColorUtils.HexToColor("B32D24A0");

		public void SetLocalTeamId(byte localTeamId)
		{
			_localTeamId = localTeamId;
		}

		/// <summary>
		/// The head entry is the event currently displayed; it is removed only when its timer
		/// fires.
		/// </summary>
		readonly Queue<CTFEvent> _eventQueue = new Queue<CTFEvent>();
		/// <summary>
		/// Starts as an empty disposable so Dispose can be called before any timer has been
		/// created.
		/// </summary>
		IDisposable _timerDisposable = UniRx.Disposable.Empty;

		/// <summary>
		/// Example: three events arrive in one frame. The first makes Count 1 and is shown; the
		/// other two only queue and are shown 60 frames apart as the timer chain reaches them.
		/// </summary>
		public void Enqueue(CTFEvent ctfEvent)
		{
			_eventQueue.Enqueue(ctfEvent);

			if (_eventQueue.Count == 1)
			{
				TryShowNext();
			}
		}

		/// <summary>
		/// Peeks rather than dequeues. On an empty queue it hides the popup and cancels the timer,
		/// which ends the chain.
		/// </summary>
		void TryShowNext()
		{
			if (_eventQueue.Count <= 0)
			{
				Visible = false;
				_timerDisposable.Dispose();
				return;
			}

			CTFEvent ctfEvent = _eventQueue.Peek();

			// An event value with no case here keeps the previous caption but is still shown with
			// a fresh timer.
			switch (ctfEvent)
			{
				case CTFEvent.YourFlagCaptured:
					Caption = "YOUR FLAG HAS BEEN CAPTURED!";
					break;
				case CTFEvent.EnemyFlagCaptured:
					Caption = "ENEMY FLAG HAS BEEN CAPTURED!";
					break;
				case CTFEvent.YourFlagTaken:
					Caption = "YOUR FLAG HAS BEEN TAKEN";
					break;
				case CTFEvent.EnemyFlagTaken:
					Caption = "ENEMY FLAG HAS BEEN TAKEN";
					break;
				case CTFEvent.YourFlagDropped:
					Caption = "YOUR FLAG HAS BEEN DROPPED!";
					break;
				case CTFEvent.EnemyFlagDropped:
					Caption = "ENEMY FLAG HAS BEEN DROPPED!";
					break;
				case CTFEvent.YourFlagReturned:
					Caption = "YOUR FLAG HAS BEEN RETURNED";
					break;
				case CTFEvent.EnemyFlagReturned:
					Caption = "ENEMY FLAG HAS BEEN RETURNED";
					break;
			}

			// The colors follow the local team, not the team the event is about.
			CaptionColor = (_localTeamId != 1 ? RedCaptionColor : BlueCaptionColor);
			BackColor = (_localTeamId != 1 ? RedBackColor : BlueBackColor);
			
			Visible = true;
			// Cancels any running timer first so only one subscription drives the queue at a time.
			_timerDisposable.Dispose();
			// Each popup stays for 60 frames, then the next one is shown or the popup is hidden. It is
			// dequeued only then, so Enqueue sees a non-empty queue during display.
			_timerDisposable = Observable.TimerFrame(APPEAR_TIME_FRAME).Subscribe(_=> 
			{
				_eventQueue.Dequeue();
				TryShowNext();
			});
		}

		/// <summary>
		/// After Clear the queue is empty, so the next Enqueue sees Count 1 and restarts display.
		/// </summary>
		public void Clear()
		{
			_eventQueue.Clear();
			_timerDisposable.Dispose();
			Visible = false;
		}

		/// <summary>
		/// Each bindable value is a Property exposed to the UI, with a plain property that reads
		/// and writes it.
		/// </summary>
		readonly Property<string> _privateCaptionProperty = new Property<string>();
		public Property<string> CaptionProperty { get { return _privateCaptionProperty; } }
		public string Caption
		{
			get { return CaptionProperty.GetValue(); }
			set { CaptionProperty.SetValue (value); }
		}


		readonly Property<Color> _privateCaptionColorProperty = new Property<Color>();
		public Property<Color> CaptionColorProperty { get { return _privateCaptionColorProperty; } }
		public Color CaptionColor
		{
			get { return CaptionColorProperty.GetValue(); }
			set { CaptionColorProperty.SetValue (value); }
		}

		readonly Property<Color> _privateBackColorProperty = new Property<Color>();
		public Property<Color> BackColorProperty { get { return _privateBackColorProperty; } }
		public Color BackColor
		{
			get { return BackColorProperty.GetValue(); }
			set { BackColorProperty.SetValue (value); }
		}

		readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue (value); }
		}


	}
}
