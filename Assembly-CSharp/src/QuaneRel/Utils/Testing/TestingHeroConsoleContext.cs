/*
 * A data-binding context that holds a hero stats text and a visibility flag as EZData properties,
 * with plain properties that read and write them.
 */
using System;
using Logic.Heroes.Models;
using UnityClient.GameMatch;
using EZData;

namespace QuaneRel.Utils.Testing
{
	public class TestingHeroConsoleContext : EZData.Context, IDisposable
	{
		MatchManager _matchManager;
		int _previousDamagaStat;
		readonly EZData.Property<string> _heroStatsEzProperty = new EZData.Property<string>();
		readonly EZData.Property<bool> _visibleEzProperty = new EZData.Property<bool>();

		#region API

		public TestingHeroConsoleContext()
		{
			
		}

		public void Configure(MatchManager matchManager)
		{
			
		}

		public void Release()
		{
			
		}

		public void Dispose()
		{
			// Dispose and Release share one teardown path.
			Release();
		}

		#endregion

		void UpdateHandler(HeroBattleStats stats)
		{
			int damage = stats.Damage;

			// A zero damage reading is replaced by the last shown value, so Dmg = 40 followed by a
			// zero update still shows 40.
			if (damage == 0)
			{
				damage = _previousDamagaStat;
			}
			
			// Writes four lines, one per stat, into the bound text.
			HeroStats = string.Format("Atk = {0}\nSpd = {1}\nDef = {2}\nDmg = {3}", stats.Attack, stats.Speed, stats.Deffence, damage);
			_previousDamagaStat = damage;
		}

		#region STD impl

		public EZData.Property<string> HeroStatsProperty
		{
			get
			{
				return _heroStatsEzProperty;
			}
		}

		public string HeroStats
		{
			get
			{
				return HeroStatsProperty.GetValue();
			}

			set
			{
				HeroStatsProperty.SetValue(value, false);
			}
		}

		public EZData.Property<bool> VisibleProperty
		{
			get
			{
				return _visibleEzProperty;
			}
		}

		public bool Visible
		{
			get
			{
				return VisibleProperty.GetValue();
			}

			set
			{
				VisibleProperty.SetValue(value, false);
			}
		}

		#endregion
	}
}
