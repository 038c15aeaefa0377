/*
 * Toggles the in-match scoreboard that is shown on demand. Initialize watches the round and match
 * tables, and Configure supplies the animator and the mode. InvokeStat slides the table in or out,
 * but will not show it while either of those tables is visible. Destroy removes the visibility
 * handlers.
 */
using System;
using EZData;
using QuaneRel.Socials;
using Ninject;
using UniRx;
using UnityClient;
using UnityClient.Heroes;
using UnityEngine;

namespace UI.Match.Statistics
{
	public class InstantTableHandler : TableHandler, IInitializable
	{
		private readonly InstantStatManager _statManager;

		private Animator _animator;

		/// <summary>
		/// _visible tracks whether InvokeStat has shown this table, separately from the base
		/// Visible flag.
		/// </summary>
		private bool _isTeamBattle;

		private bool _visible;

		private bool _canInvokeStat = true;

		private IDisposable _disposable = Disposable.Empty;

		[Inject]
		public RoundTableHandler RoundTableHandler { get; set; }

		[Inject]
		public MatchTableHandler MatchTableHandler { get; set; }

		public InstantTableHandler(INetworkManager networkManager, GCManager gcManager, InstantStatManager statManager)
			: base(networkManager, gcManager)
		{
			_statManager = statManager;
		}

		public void Initialize()
		{
			RoundTableHandler.VisibleProperty.OnChange += roundTableHandler_visibleProperty_OnChange;
			MatchTableHandler.VisibleProperty.OnChange += matchTableHandler_visibleProperty_OnChange;
		}

		private void roundTableHandler_visibleProperty_OnChange()
		{
			// When the round table appears, any queued "in" trigger is cancelled and this table is
			// marked as not shown.
			if (RoundTableHandler.VisibleProperty.GetValue())
			{
				ResetTableInTrigger();
				_visible = false;
			}
		}

		private void matchTableHandler_visibleProperty_OnChange()
		{
			if (MatchTableHandler.VisibleProperty.GetValue())
			{
				_visible = false;
			}
		}

		public void Configure(Animator animator, bool isTeamBattle)
		{
			_animator = animator;
			_isTeamBattle = isTeamBattle;
		}

		private bool Enabled
		{
			get
			{
				return !MatchTableHandler.Visible && !RoundTableHandler.Visible;
			}
		}

		public void InvokeStat()
		{
			if (!_canInvokeStat)
			{
				return;
			}
			// Further calls are ignored until 15 Update frames have passed, so a quick double tap
			// cannot show and hide the table at once.
			_canInvokeStat = false;
			_disposable = Observable.TimerFrame(15, FrameCountType.Update).Subscribe(delegate
			{
				_canInvokeStat = true;
				_disposable.Dispose();
			});
			SimpleLogger.Logger.Log("_visible = " + _visible);
			if (!_visible)
			{
				if (Enabled)
				{
					FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("leaderboard");
					ShowResults(_statManager.MatchResults, true);
					// The trigger name depends on the mode given to Configure, which must run
					// before this.
					string trigger = ((!_isTeamBattle) ? "deathmatch.table.in" : "teambattle.table.in");
					_animator.SetTrigger(trigger);
					_visible = true;
				}
				else
				{
					ResetTableInTrigger();
				}
			}
			else
			{
				FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("Match_leaderboard", "dismiss");
				Visible = false;
				_visible = false;
				_animator.SetTrigger("table.out");
				// Resetting the "in" trigger drops any show request the animator has not yet
				// consumed.
				ResetTableInTrigger();
			}
		}

		private void ResetTableInTrigger()
		{
			string trigger = ((!_isTeamBattle) ? "deathmatch.table.in" : "teambattle.table.in");
			_animator.ResetTrigger(trigger);
		}

		public override void Destroy()
		{
			base.Destroy();
			RoundTableHandler.VisibleProperty.OnChange -= roundTableHandler_visibleProperty_OnChange;
			MatchTableHandler.VisibleProperty.OnChange -= matchTableHandler_visibleProperty_OnChange;
		}
	}
}
